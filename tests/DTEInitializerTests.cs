using System;
using AlneRio.TestRunner;
using Xunit;

namespace AlneRio.Tests
{
	public class DTEInitializerTests
	{
		public class Dte
		{
			public string Name = "the DTE";
		}

		public class DteReader : MarshalByRefObject
		{
			public string Read()
			{
				// Read by reflection: the object keeps the type of the domain it came from.
				object dte = AppDomain.CurrentDomain.GetData("DTE");
				return (string)dte.GetType().GetField("Name").GetValue(dte);
			}
		}

		[Fact]
		public void TheObjectIsTheOtherDomainsDTE()
		{
			AppDomain domain = AppDomain.CreateDomain("dte", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				// Its teardown releases a COM object, which needs a real one.
				new DTEInitializer(new Dte(), domain);
				DteReader reader = (DteReader)domain.CreateInstanceAndUnwrap(typeof(DteReader).Assembly.FullName, typeof(DteReader).FullName);
				Assert.Equal("the DTE", reader.Read());
			}
			finally
			{
				AppDomain.Unload(domain);
			}
		}
	}
}
