/*
 * Holds this machine's identity and cached per-IP server results. LocalInfo resolves the host
 * name, a domain-qualified name and local addresses, then tells whether a reported local host name
 * came with a foreign IP. ServerInfo is one cached result whose lifetime is set from the static
 * cacheTimeout and can be extended, reset or copied from another entry.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace jalsavel
{
	public class LocalInfo
	{
		public List<string> Ips = new List<string>();
		public string computerFullName = "";
		private string computerName = "";
        private string localADDomain = "";
        public LocalInfo(string localADDomainName)
        {
            this.localADDomain = localADDomainName;
			this.computerName = Dns.GetHostName();
            this.computerFullName = computerName;
            // Appends the domain only if the name doesn't already end with it, ignoring case.
            // "pc1" with "corp.local" becomes "pc1.corp.local". An empty domain leaves the name
            // unchanged, since every string ends with "".
            if (!this.computerFullName.EndsWith(this.localADDomain, StringComparison.OrdinalIgnoreCase))
            {
                if (!this.computerFullName.EndsWith("."))
                {
                    this.computerFullName += ".";
                }
                this.computerFullName += this.localADDomain;
            }

			getLocalIPs();
		}

		private void getLocalIPs()
		{
			try
			{
				string compName = Dns.GetHostName();
				IPHostEntry ipe = Dns.GetHostEntry(compName);
				Ips.Clear();
				foreach (IPAddress ipa in ipe.AddressList)
				{
					Ips.Add(ipa.ToString());
				}
			}
			catch (System.Exception ex)
			{

				// On lookup failure Ips stays empty, so isWrongParsedAsLocal then returns true for
				// any IP paired with this host's name.
				JALSAVEL.log("Initialize local info exception occurred. msg={0}", ex.Message);
			}
		}

		/// <summary>
		/// True only when the host name matches this machine's short or full name and the IP is not
		/// among the local addresses. The IP match is exact string equality.
		/// </summary>
		public bool isWrongParsedAsLocal(string IP, string hostname)
		{
			bool retval = false;
			// If the hostname is the same as this agent's hostname,
			//  then check the agent's Ip address, if they are not the same,
			//  we should hit a Native Mode

			if (hostname.Equals(this.computerName,StringComparison.OrdinalIgnoreCase) ||
                hostname.Equals(this.computerFullName, StringComparison.OrdinalIgnoreCase))
			{

				bool isLocalAddress = false;
				foreach (string ip in this.Ips)
				{
					if (ip == IP)
					{
						isLocalAddress = true;
						break;
					}
				}

				retval = !isLocalAddress;
			}

			return retval;
		}

	}

	public class ServerInfo
	{
		public const int EXPIRATION_IN_SECONDS = 600; //10 minute cache
		public const int EXPIRATION_MINIMUM_SECONDS = 60;
		public string IP;
		public MyCommand myCommand;
		public List<UserInfo> users = new List<UserInfo>();
		public List<UserInfo> users_noGroup;
		public string Error;
		public string ClientSideError;
		private DateTime expires;
		private DateTime createTime = DateTime.Now;
		public TimeSpan requestDuration;
		public bool isRequestPending;
		public bool localAddress;
		public bool fromSetUser;
		public bool isSSOClientAvailable;

		public ServerInfo(string ip,MyCommand cmd) {
			IP = ip;
			myCommand = cmd;
			// Reads the static cacheTimeout when the entry is created, so changing it affects only
			// entries created afterward.
			expires = DateTime.Now.AddSeconds(cacheTimeout);
			isRequestPending = false;
			localAddress = false;
			fromSetUser = false;
			isSSOClientAvailable = false;
		}

		internal void extendTimeout(int seconds)
		{
			// Adds to the current expiry instead of to now, so repeated calls accumulate.
			expires = expires.AddSeconds(seconds);
		}

		internal void forceExpiration(int seconds)
		{
			// Resets expiry relative to now; passing 0 or a negative value makes the entry expired
			// immediately or at once.
			expires = DateTime.Now.AddSeconds(seconds);
		}

		public string formatDuration() {
			// Whole seconds plus zero-padded milliseconds: 2.345 s gives "2.345" and 3.007 s gives
			// "3.007".
			return String.Format("{0}.{1}", Math.Floor(requestDuration.TotalSeconds), requestDuration.Milliseconds.ToString("000"));
		}

		internal bool isExpired()
		{
			return expires < DateTime.Now;
		}

		internal int iSecondsTillExpiration()
		{
			int nReturn = 0;

			if (isExpired())
			{
				nReturn = -1;
			}
			else
			{
				TimeSpan diff = expires - DateTime.Now;
				// Truncates toward zero, so with under a second left this returns 0 rather than
				// -1.
				nReturn = (int)diff.TotalSeconds;
			}
			return nReturn;
		}

		internal string SecondsTillExpiration()
		{
			string expirationMessage = null;
			int iSeconds = iSecondsTillExpiration();
			// Treats 0 as expired too, so the last partial second already reads "EXPIRED".
			if (iSeconds <= 0)
			{
				expirationMessage = "EXPIRED";
			}
			else
			{
				expirationMessage = iSeconds.ToString();
			}

			return expirationMessage;
		}

		internal void SetSameExpires(ServerInfo si)
		{
			// Copies both timestamps so the two entries report the same age and expire together.
			this.createTime = si.createTime;
			this.expires = si.expires;
		}

		internal string DumpTimestamp()
		{
			return String.Format("ServerInfo: IP={0}, create:{1}, expires:{2}, seconds till expired:{3}s", this.IP,
				this.createTime.ToLongTimeString(), this.expires.ToLongTimeString(), this.iSecondsTillExpiration());
		}

		public static int cacheTimeout = EXPIRATION_IN_SECONDS;
		public static int enableAPIV2 = 0;
	}
}
