/*
 * Tests that merging a strong-named assembly's binding into a configuration file keeps the
 * existing settings, leaves one entry after a second merge, and lets AssemblyResolver find the
 * assembly from the saved file. It also tests that an unsigned assembly is refused and the
 * document stays empty.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using AlneRio.TestRunner;
using Xunit;

namespace AlneRio.Tests
{
	public class ConfigTests
	{
		[Fact]
		public void AMergedConfigResolvesThroughAssemblyResolver()
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "<configuration><appSettings><add key='k' value='v'/></appSettings></configuration>");
			try
			{
				ConfigDocument doc = new ConfigDocument();
				doc.Load(file);
				Assembly alneRio = typeof(ConfigDocument).Assembly;
				DependentAssemblyUtilities.MergeDependentAssembly(doc, alneRio);
				// Merging twice checks that the second entry replaces the first, so exactly one
				// dependentAssembly must remain.
				DependentAssemblyUtilities.MergeDependentAssembly(doc, alneRio);
				doc.Save(file);

				XmlNamespaceManager mgr = new XmlNamespaceManager(doc.XmlDocument.NameTable);
				mgr.AddNamespace("asm", "urn:schemas-microsoft-com:asm.v1");
				Assert.Equal(1, doc.XmlDocument.SelectNodes("//asm:dependentAssembly", mgr).Count);
				Assert.NotNull(doc.XmlDocument.SelectSingleNode("/configuration/appSettings/add[@key='k']"));

				using (AssemblyResolver resolver = new AssemblyResolver(file))
				{
					Assert.Equal(alneRio.Location, resolver.FindAssembly(alneRio.FullName).Location);
					Assert.Null(resolver.FindAssembly("Unlisted, Version=1.0.0.0"));
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void AnAssemblyWithoutAStrongNameIsNotMerged()
		{
			ConfigDocument doc = new ConfigDocument();
			// This test assembly has no strong name, so the merge is expected to throw before
			// anything is written.
			Assert.Throws<ApplicationException>(() => DependentAssemblyUtilities.MergeDependentAssembly(doc, typeof(ConfigTests).Assembly));
			Assert.True(doc.IsEmpty());
		}
	}
}
