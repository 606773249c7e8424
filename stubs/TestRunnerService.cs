// Stand-in for the add-in's TestRunner.asmx web service. The add-in is a host program that is not
// here; this answers its two SOAP 1.1 operations so that the client in
// src/AlneRio/TestRunner/WebClient can be run against it. It records each call it receives.
using System;
using System.Collections;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace Stubs
{
	public class TestRunnerService : IDisposable
	{
		const string NAMESPACE = "http://tempuri.org/";
		HttpListener _listener = new HttpListener();
		ArrayList _calls = ArrayList.Synchronized(new ArrayList());

		/// <summary>
		/// Serves /NUnitAddIn/TestRunner.asmx on 127.0.0.1 at the port given.
		/// </summary>
		public TestRunnerService(int port)
		{
			Url = "http://127.0.0.1:" + port + "/NUnitAddIn/TestRunner.asmx";
			_listener.Prefixes.Add("http://127.0.0.1:" + port + "/NUnitAddIn/");
			_listener.Start();
			Thread thread = new Thread(serve);
			thread.IsBackground = true;
			thread.Start();
		}

		public readonly string Url;

		/// <summary>
		/// The operations received, in order.
		/// </summary>
		public string[] Calls
		{
			get { return (string[])_calls.ToArray(typeof(string)); }
		}

		void serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					context = _listener.GetContext();
				}
				catch (Exception)
				{
					return; // stopped
				}
				XmlDocument request = new XmlDocument();
				request.Load(context.Request.InputStream);
				XmlNamespaceManager mgr = new XmlNamespaceManager(request.NameTable);
				mgr.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
				XmlNode operation = request.SelectSingleNode("/soap:Envelope/soap:Body/*", mgr);
				string action = (context.Request.Headers["SOAPAction"] ?? "").Trim('"');

				string body;
				if (operation != null && operation.NamespaceURI == NAMESPACE && action == NAMESPACE + operation.LocalName
					&& (operation.LocalName == "Run" || operation.LocalName == "AbortRun"))
				{
					_calls.Add(operation.LocalName);
					// The wrapped response element; Run's holds its result.
					string result = operation.LocalName == "Run" ? "<RunResult />" : "";
					body = "<" + operation.LocalName + "Response xmlns=\"" + NAMESPACE + "\">" + result + "</" + operation.LocalName + "Response>";
				}
				else
				{
					context.Response.StatusCode = 500;
					body = "<soap:Fault><faultcode>soap:Client</faultcode><faultstring>Unknown operation " + action + "</faultstring></soap:Fault>";
				}

				byte[] response = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>"
					+ "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + body + "</soap:Body></soap:Envelope>");
				context.Response.ContentType = "text/xml; charset=utf-8";
				context.Response.ContentLength64 = response.Length;
				context.Response.OutputStream.Write(response, 0, response.Length);
				context.Response.Close();
			}
		}

		public void Dispose()
		{
			_listener.Close();
		}
	}
}
