/*
 * Builds TCP and HTTP remoting channels whose server formatters use the Full type filter level
 * instead of the default. If setting that up throws a RemotingException, the code falls back to a
 * default formatter provider.
 */
using System.Collections;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Contexts;

namespace TortaTec.Remoting {
	class ChannelUtils {
		public static TcpChannel GetFullTcpChannel() {
			IDictionary properties = new Hashtable();
			properties["name"] = "";
			properties["port"] = 0;
			properties["bindTo"] = "127.0.0.1";
			return GetFullTcpChannel(properties);
		}
		public static TcpChannel GetFullTcpChannel(IDictionary properties) {
			BinaryClientFormatterSinkProvider clientProv = new BinaryClientFormatterSinkProvider();
			BinaryServerFormatterSinkProvider serverProv;
			try {
				IDictionary provProperties = new Hashtable();
				provProperties["typeFilterLevel"] = "Full";
				ICollection sinkProviders = new ArrayList();
				serverProv = new BinaryServerFormatterSinkProvider(provProperties, sinkProviders);
			} catch(RemotingException) {
				serverProv = new BinaryServerFormatterSinkProvider();
			}
			return new TcpChannel(properties, clientProv, serverProv);
		}
		/// <summary>
		/// Works like the TCP version but with SOAP formatters, and it has no parameterless
		/// overload, so callers supply the channel properties.
		/// </summary>
		public static HttpChannel GetFullHttpChannel(IDictionary properties) {
			SoapClientFormatterSinkProvider clientProv = new SoapClientFormatterSinkProvider();
			SoapServerFormatterSinkProvider serverProv;
			try {
				IDictionary provProperties = new Hashtable();
				provProperties["typeFilterLevel"] = "Full";
				ICollection sinkProviders = new ArrayList();
				serverProv = new SoapServerFormatterSinkProvider(provProperties, sinkProviders);
			} catch(RemotingException) {
				serverProv = new SoapServerFormatterSinkProvider();
			}
			return new HttpChannel(properties, clientProv, serverProv);
		}
	}
}
