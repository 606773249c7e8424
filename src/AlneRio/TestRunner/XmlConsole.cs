/*
 * Writes objects as XML elements to standard error, with Init opening a Tests wrapper that
 * disposing the returned handle closes; XmlConsoleSink only dispatches elements below the top
 * level, so writes belong inside that scope.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace AlneRio.TestRunner
{
	public class XmlConsole
	{
		private class Disposable : IDisposable
		{
			TextWriter _writer;
			public Disposable(TextWriter writer)
			{
				_writer = writer;
				_writer.WriteLine("<Tests>");
			}

			#region IDisposable Members

			void IDisposable.Dispose()
			{
				_writer.WriteLine("</Tests>");
			}

			#endregion
		}

		static TextWriter __writer;

		static XmlConsole()
		{
			__writer = Console.Error;
		}

		public static IDisposable Init()
		{
			return new XmlConsole.Disposable(__writer);
		}

		public static void WriteLine(object ob)
		{
			XmlNode node = serializeToNode(ob);
			__writer.WriteLine(node.OuterXml);
		}

		static XmlNode serializeToNode(object ob)
		{
			StringWriter sw = new StringWriter();
			XmlTextWriter xtw = new XmlTextWriter(sw);
			XmlSerializer xs = new XmlSerializer(ob.GetType());
			xs.Serialize(xtw, ob);

			StringReader sr = new StringReader(sw.ToString());
			XmlTextReader xtr = new XmlTextReader(sr);

			XmlDocument document = new XmlDocument();
			XmlNode node = document.ReadNode(xtr);
			// XmlSerializer normally starts its output with an XML declaration; only the element
			// after it is returned, so each written entry is a bare element.
			if (node.NodeType == XmlNodeType.XmlDeclaration)
			{
				// skip past the xml declaration
				node = document.ReadNode(xtr);
			}
			return node;
		}
	}
}
