/*
 * Tests CastingProxy and AdHocDefaults. CastingProxy lets an object be used through a look-alike
 * interface or copied into a look-alike class. AdHocDefaults finds a type's Main and builds
 * default arguments for a method.
 */
using System;
using System.Reflection;
using AlneRio.TestRunner;
using Xunit;

namespace AlneRio.Tests
{
	public class ReflectionTests
	{
		public class Point { public int X; public string Label { get; set; } }
		public class LookAlikePoint { public int X; public string Label { get; set; } }

		public interface ICounter
		{
			int Add(int amount);
			int Take(LookAlikePoint point);
		}

		public class Counter
		{
			public int Total;
			public int Add(int amount) { return Total += amount; }
			public int Take(Point point) { return Total += point.X; }
		}

		[Fact]
		public void MarshalProxiesAnInterfaceAndCopiesAClass()
		{
			Counter counter = new Counter();
			ICounter proxy = (ICounter)CastingProxy.Marshal(typeof(ICounter), typeof(Counter), counter);
			Assert.Equal(2, proxy.Add(2));
			// Take is declared with LookAlikePoint but Counter expects Point, so the argument must
			// be converted; 2 + 3 gives 5 on the real counter.
			Assert.Equal(5, proxy.Take(new LookAlikePoint { X = 3 }));
			Assert.Equal(5, counter.Total);

			LookAlikePoint copy = (LookAlikePoint)CastingProxy.Marshal(typeof(LookAlikePoint), typeof(Point), new Point { X = 7, Label = "seven" });
			Assert.Equal(7, copy.X);
			Assert.Equal("seven", copy.Label);
		}

		class PrivateMain { static void Main() { } }
		class TwoMains { static void Main() { } static void Main(string[] args) { } }
		static void Parameters(string[] a, int[,] b, int c, string d) { }

		[Fact]
		public void AdHocDefaultsFindMainAndDefaultTheParameters()
		{
			Assert.Equal("Main", AdHocDefaults.GetDefaultMethod(typeof(PrivateMain)).Name);
			// A private Main is found, but a type with two Main overloads is ambiguous and is
			// refused.
			Assert.Throws<ApplicationException>(() => AdHocDefaults.GetDefaultMethod(typeof(TwoMains)));

			MethodInfo method = typeof(ReflectionTests).GetMethod("Parameters", BindingFlags.Static | BindingFlags.NonPublic);
			Assert.Same(method, AdHocDefaults.GetDefaultMethod(method));
			object[] values = AdHocDefaults.GetDefaultParameters(method.GetParameters());
			// Expected defaults: arrays come back empty with every dimension zero, while the int
			// and string parameters get null.
			Assert.Empty((string[])values[0]);
			Assert.Equal(new[] { 0, 0 }, new[] { ((int[,])values[1]).GetLength(0), ((int[,])values[1]).GetLength(1) });
			Assert.Null(values[2]);
			Assert.Null(values[3]);
		}
	}
}
