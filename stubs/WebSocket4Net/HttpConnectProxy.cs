// Stands in for WebSocket4Net (SuperSocket.ClientEngine.Proxy.HttpConnectProxy): an HTTP CONNECT proxy endpoint,
// handed on to ClientWebSocket as a WebProxy.
using System.Net;

namespace SuperSocket.ClientEngine.Proxy
{
    public class HttpConnectProxy
    {
        // the receive buffer is ClientWebSocket's own
        public HttpConnectProxy(EndPoint proxyEndPoint, int receiveBufferSize)
        {
            ProxyEndPoint = proxyEndPoint;
        }

        public EndPoint ProxyEndPoint { get; private set; }

        internal IWebProxy ToWebProxy()
        {
            DnsEndPoint dns = ProxyEndPoint as DnsEndPoint;
            if (dns != null)
            {
                return new WebProxy(dns.Host, dns.Port);
            }
            IPEndPoint ip = (IPEndPoint)ProxyEndPoint;
            return new WebProxy(ip.Address.ToString(), ip.Port);
        }
    }
}
