/*
 * Wraps a SOAP web service offering Run and AbortRun operations at a fixed local endpoint, each
 * with a blocking call and a Begin/End asynchronous pair. Every call passes its operation name and
 * argument array to the SoapHttpClientProtocol base class, which serializes them as
 * document-literal wrapped XML. The request and response classes declare no members.
 */
namespace AlneRio.TestRunner.WebClient
{
	using System.Diagnostics;
	using System.Xml.Serialization;
	using System;
	using System.Web.Services.Protocols;
	using System.Web.Services.Description;
	using System.ComponentModel;
	using System.Web.Services;

	[DesignerCategory("code")]
	[WebServiceBinding(Name="TestRunnerSoap", Namespace="http://tempuri.org/")]
	[DebuggerStepThrough()]
	public class TestRunner : SoapHttpClientProtocol
	{
		public TestRunner()
		{
			// Every new instance targets this loopback port; callers can reassign Url before
			// calling.
			Url = "http://127.0.0.1:4354/NUnitAddIn/TestRunner.asmx";
		}

		[SoapDocumentMethod("http://tempuri.org/Run", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
		public RunResponse Run(RunRequest request)
		{
			object[] results = Invoke("Run", new object[]
			{
				request
			});
			// Invoke returns one element per return value, so the single RunResponse sits at index
			// 0.
			return (RunResponse)results[0];
		}

		public IAsyncResult BeginRun(RunRequest request, AsyncCallback callback, object asyncState)
		{
			return BeginInvoke("Run", new object[]
			{
				request
			}, callback, asyncState);
		}

		/// <summary>
		/// Needs the IAsyncResult returned by BeginRun; results are read the same way as in Run.
		/// </summary>
		public RunResponse EndRun(IAsyncResult asyncResult)
		{
			object[] results = EndInvoke(asyncResult);
			return (RunResponse)results[0];
		}

		[SoapDocumentMethod("http://tempuri.org/AbortRun", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
		public void AbortRun()
		{
			Invoke("AbortRun", new object[]
			{
			});
		}

		public IAsyncResult BeginAbortRun(AsyncCallback callback, object asyncState)
		{
			return BeginInvoke("AbortRun", new object[]
			{
			}, callback, asyncState);
		}

		public void EndAbortRun(IAsyncResult asyncResult)
		{
			EndInvoke(asyncResult);
		}
	}

	/// <summary>
	/// Declaring TimeSpan here makes an unqualified TimeSpan inside this namespace resolve to this
	/// class rather than System.TimeSpan.
	/// </summary>
	[XmlType(Namespace="http://tempuri.org/")]
	public class TimeSpan
	{
		public TimeSpan()
		{
		}
	}

	[XmlType(Namespace="http://tempuri.org/")]
	public class RunRequest
	{
		public RunRequest()
		{
		}
	}

	[XmlType(Namespace="http://tempuri.org/")]
	public class RunResponse
	{
		public RunResponse()
		{
		}
	}
}
