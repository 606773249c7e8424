/*
 * Tests that ModulesConfig can load a web configuration, replace an httpModules entry by name, and
 * save it without losing the attributes and elements it does not model.
 */
using System.IO;
using System.Xml;
using AlneRio.TestRunner.Web;
using Xunit;

namespace AlneRio.Tests
{
	public class ModulesConfigTests
	{
		[Fact]
		public void AddUniqueReplacesAnEntryAndSaveKeepsWhatIsNotModelled()
		{
			// The input holds a remove, an unrelated add and a TestRunner add with an extra
			// attribute, plus version, appSettings and pages outside the modelled parts.
			string xml = "<configuration version='1'><appSettings/><system.web><pages/><httpModules>"
				+ "<remove name='First'/><add name='Timer' type='TimerModule'/><add name='TestRunner' type='TestRunner' extra='x'/>"
				+ "</httpModules></system.web></configuration>";
			ModulesConfig config = ModulesConfig.Load(new StringReader(xml));

			config.systemWeb.httpModules.AddUnique("TestRunner", "NewTestRunner");
			StringWriter writer = new StringWriter();
			ModulesConfig.Save(writer, config);

			XmlDocument saved = new XmlDocument();
			saved.LoadXml(writer.ToString());
			Assert.Equal("1", saved.SelectSingleNode("/configuration/@version").Value);
			Assert.NotNull(saved.SelectSingleNode("/configuration/appSettings"));
			Assert.NotNull(saved.SelectSingleNode("/configuration/system.web/pages"));
			Assert.NotNull(saved.SelectSingleNode("//httpModules/remove[@name='First']"));
			Assert.Equal("TimerModule", saved.SelectSingleNode("//httpModules/add[@name='Timer']/@type").Value);
			// AddUnique must leave exactly one TestRunner entry, now with the new type.
			XmlNodeList runners = saved.SelectNodes("//httpModules/add[@name='TestRunner']");
			Assert.Equal(1, runners.Count);
			Assert.Equal("NewTestRunner", runners[0].Attributes["type"].Value);
		}
	}
}
