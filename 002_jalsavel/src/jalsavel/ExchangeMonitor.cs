using System;

namespace jalsavel
{
    /// <summary>
    /// An Exchange Monitor contact: an Event Log Monitor entry on port 4136 with the interval at
    /// which it checks sessions.
    /// </summary>
    [Serializable]
    public class ExchangeMonitor : EventLogMonitor
    {
        public int sessionCheckInterval;

        public ExchangeMonitor()
        {
            this.port = JALSAVEL.EM_CLIENT_PORT;
        }

        public override string ToString()
        {
            return string.Format("domain={0}, IP={1}, port={2}, local={3}, interval={4}, Exchange Monitor",
                domain, IP, port, isLocal ? "yes" : "no", sessionCheckInterval);
        }
    }
}
