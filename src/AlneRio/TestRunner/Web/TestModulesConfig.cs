/*
 * Loads a web.config into XmlSerializer-bound classes, changes the add entries under httpModules,
 * and writes the file back. Each level keeps the elements and attributes it does not model in
 * XmlAnyElement and XmlAnyAttribute arrays, so they are written out again on save. TestLoad runs
 * this round trip on an inline sample and prints the XML before and after to debug output.
 */
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace AlneRio.TestRunner.Web {
	/// <summary>
	/// Test the ModulesConfig stuff.
	/// </summary>
	public class TestModulesConfig {
		private const string _xml = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n\t\t<configuration>\r\n\t\t\t<system.web>\r\n\t\t\t\t<httpModules>\r\n\t\t\t\t\t<remove name=\"First\" type=\"First, TimerModule\" />\r\n\t\t\t\t\t<add name=\"Timer\" type=\"TimerModule, TimerModule\" />\r\n\t\t\t\t\t<add name=\"TestRunner\" type=\"TestRunner, TestRunner\" />\r\n\t\t\t\t\t<remove name=\"Last\" type=\"Last, TimerModule\" />\r\n\t\t\t\t</httpModules>\r\n\t\t\t</system.web>\r\n\t\t</configuration>\r\n\t\t";
		public void TestLoad() {
			Debug.WriteLine(_xml, "old");
			StringReader reader = new StringReader(_xml);
			ModulesConfig config = ModulesConfig.Load(reader);
			config.systemWeb.httpModules.AddUnique("TestRunner", "NewTestRunner");
			StringWriter writer = new StringWriter();
			ModulesConfig.Save(writer, config);
			Debug.WriteLine(writer.ToString(), "new");
		}
	}

	/// <summary>
	/// Represents a web.config file.
	/// </summary>
	[XmlRoot("configuration")]
	public class ModulesConfig {
		[XmlAnyElement] public XmlElement[] anyElements;
		[XmlAnyAttribute] public XmlAttribute[] anyAttributes;
		[XmlElement("system.web")] public SystemWeb systemWeb;
	
		public static ModulesConfig Load(TextReader reader) {
			XmlSerializer deserializer = new XmlSerializer(typeof(ModulesConfig));
			return (ModulesConfig) deserializer.Deserialize(reader);
		}

		public static void Save(TextWriter writer, ModulesConfig config) {
			XmlSerializer serializer = new XmlSerializer(typeof(ModulesConfig));
			XmlSerializerNamespaces n = new XmlSerializerNamespaces();
			// Mapping an empty prefix to the empty namespace keeps XmlSerializer from adding xsi
			// and xsd declarations to the root element.
			n.Add("", "");
			serializer.Serialize(writer, config, n);
		}

		public class SystemWeb {
			[XmlAnyElement] public XmlElement[] anyElements;
			[XmlAnyAttribute] public XmlAttribute[] anyAttributes;
			public HttpModules httpModules = new HttpModules();
		}

		public class HttpModules {
			[XmlAnyElement] public XmlElement[] anyElements;
			[XmlAnyAttribute] public XmlAttribute[] anyAttributes;
			/// <summary>
			/// Only add children bind here, each as an Add; remove and any other child elements
			/// land in anyElements.
			/// </summary>
			[XmlElement("add", typeof(Add))] public IList adds = new ArrayList();

			/// <summary>
			/// Replaces rather than updates: a matching entry is dropped and a new one appended, so
			/// in TestLoad the TestRunner entry ends up last with type NewTestRunner.
			/// </summary>
			public void AddUnique(string name, string type) {
				Add add = find(name);
				if (add != null) {
					adds.Remove(add);
				}
				add = new Add();
				add.name = name;
				add.type = type;
				adds.Add(add);
			}

			/// <summary>
			/// Returns the first entry whose name matches by case-sensitive comparison, or null if
			/// none does.
			/// </summary>
			public Add find(string name) {
				foreach (Add add in adds) {
					if (add.name == name) return add;
				}
				return null;
			}

		}

		[XmlRoot("add")]
		public class Add {
			[XmlAnyElement] public XmlElement[] anyElements;
			[XmlAnyAttribute] public XmlAttribute[] anyAttributes;
			[XmlAttribute] public string name;
			[XmlAttribute] public string type;
		}
	}
}
