/*
 * Holds one command's authentication details and stamps its creation time, which getDatetimeString
 * formats with current-culture defaults.
 */
using System;

namespace structs_namespace
{
	public class stCmdAuthStatus {
		public bool bFromAD;
		public int nPort;
		public string strUserIP;
		public string strUserName;
		public string strCmd;

		public string strFrom;
		public string strIP;
		public string strDomain;
		private DateTime dtLastAuth;
		public stCmdAuthStatus() {
			dtLastAuth = DateTime.Now;
		}

		public string getDatetimeString() {
			return dtLastAuth.ToString();
		}
	}
}
