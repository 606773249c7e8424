/*
 * Exercises the web service client proxy against a stub service through synchronous, begin/end and
 * abort calls, and checks that it fails when nothing listens.
 */
using System.Net;
using System.Net.Sockets;
using TestRunnerClient = AlneRio.TestRunner.WebClient.TestRunner;
using AlneRio.TestRunner.WebClient;
using Stubs;
using Xunit;

namespace AlneRio.Tests
{
	public class WebClientTests
	{
		/// <summary>
		/// Binding to port 0 lets the system pick a free loopback port, which is read back and
		/// released for the service or the unreachable URL to use.
		/// </summary>
		static int freePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		[Fact]
		public void TheClientsCallsReachTheService()
		{
			using (TestRunnerService service = new TestRunnerService(freePort()))
			{
				TestRunnerClient client = new TestRunnerClient();
				client.Url = service.Url;

				Assert.NotNull(client.Run(new RunRequest()));
				Assert.NotNull(client.EndRun(client.BeginRun(new RunRequest(), null, null)));
				client.AbortRun();

				// The begin/end pair is expected to show up as a second Run.
				Assert.Equal(new[] { "Run", "Run", "AbortRun" }, service.Calls);
			}
		}

		[Fact]
		public void RunThrowsWhenNoServiceListens()
		{
			TestRunnerClient client = new TestRunnerClient();
			client.Url = "http://127.0.0.1:" + freePort() + "/NUnitAddIn/TestRunner.asmx";
			Assert.Throws<WebException>(() => { client.Run(new RunRequest()); });
		}
	}
}
