/*
 * Holds one event log monitor endpoint: domain, IP, type, port and whether it is local. The port
 * defaults to JALSAVEL.ELM_CLIENT_PORT. Clone copies the fields, the match helpers look a monitor
 * up by domain or IP, and the two string methods format it for display.
 */
using System;

namespace jalsavel
{
    [Serializable]
    public class EventLogMonitor : ICloneable
    {

        public string domain;            // manual wagri settings of domain names ie: ADSINFO.DomainName      
        public string IP;
        public string Type;
        public int    port;
        public bool   isLocal;

        public EventLogMonitor()
        {
            this.port = JALSAVEL.ELM_CLIENT_PORT;
        }


        public virtual Object Clone()
        {
            // all fields are values or immutable strings, so a field copy is a full copy
            return MemberwiseClone();
        }

        public bool findMatchByDomainName(EventLogMonitor elm)
        {
            // Ignores case; this instance's domain must be non-null.
            return domain.Equals(elm.domain, StringComparison.OrdinalIgnoreCase);
        }

        public bool findMatchByIP(EventLogMonitor elm)
        {
            // Unlike the domain match, this is an ordinal comparison that respects case.
            return IP.Equals(elm.IP);
        }

        public override string ToString()
        {
            return string.Format("domain={0}, IP={1}, port={2}, local={3}, Event Log Monitor", 
                domain, IP, port , isLocal? "yes" : "no");
        }

        public string IPInfoString()
        {
            if(isLocal)
                return string.Format("IP={0}(Local)", IP);
            else
                return string.Format("IP={0}", IP);
        }
    }
}
