namespace Mivorio
{
    /// <summary>
    /// A server address by host name or IP text and port, as the server list gives it.
    /// </summary>
    public class DnsEndPoint
    {
        public DnsEndPoint(string host, int port)
        {
            Host = host;
            Port = port;
        }

        public string Host { get; private set; }
        public int Port { get; private set; }
    }

    public static class DnsEndPointUtility
    {
        /// <summary>
        /// Reads "host:port"; an address without a host or with a port outside 1 to 65535 returns
        /// null.
        /// </summary>
        public static DnsEndPoint TryParse(string url)
        {
            if (string.IsNullOrEmpty(url))
                return null;

            var n = url.LastIndexOf(':');
            if (n <= 0)
                return null;

            int port;
            if (!int.TryParse(url.Substring(n + 1), out port) || port < 1 || port > 65535)
                return null;

            return new DnsEndPoint(url.Substring(0, n), port);
        }
    }
}
