/*
 * Parses the tokens held in the inherited cmdArray into typed results: user lists, version
 * details, logon or logoff events, and a command kind. Server replies are split into blocks that
 * each start with an "N=" token. Key=value tokens inside a block are read with surrounding quotes
 * stripped, and tokens with an empty key or empty value are skipped. Most parsers catch their own
 * exceptions and return null or CMD_UNKNOWN, so callers must check for those values rather than
 * expect a throw.
 */
using System;
using System.Collections.Generic;

namespace jalsavel
{
	public class SSOClientResponse : MyCommand
    {
        public SSOClientResponse(string str) : base(str)
        {
        }

		/// <summary>
		/// CMD_GET_USER is pinned to 0 and the rest count up in order, so reordering members
		/// changes their integer values.
		/// </summary>
		public enum COMMAND_TYPE {
			CMD_GET_USER=0,
			CMD_GET_VERSION,
			CMD_SET_DOMAIN,
			CMD_SET_DEBUG_ON,
			CMD_SET_DEBUG_OFF,
			CMD_QUIT,
			CMD_EVENT,
			CMD_RESET,
			CMD_GET_LOG,
			CMD_LOG_OFF,
			CMD_SET_INTERVAL,
			CMD_SET_CLEAR_CACHE_ON,
			CMD_SET_CLEAR_CACHE_OFF,
			CMD_ADMD_CONNECTED,
			CMD_ADMD_DISCONNECTED,
			CMD_SET_KEEPALIVE,
			CMD_KEEP_ALIVE,
			CMD_GET_CLEAR_CACHE_STATUS,
			CMD_GET_ELM_DEBUG_STATUS,
			CMD_SET_API_VERSION2,
			CMD_UNKNOWN
		};


        public enum LOG_EVENT_TYPE
        {
            LOG_EVENT_LOGON = 0,
            LOG_EVENT_LOGOFF,
            LOG_EVENT_UNKNOWN,
        }

        public class LOG_EVENT_INFO
        {
            public string IP;
            public string username;
            public string logon_domain;
            public List<string> groups;
            public LOG_EVENT_TYPE eventType;
            public LOG_EVENT_INFO()
            {
                IP = String.Empty;
                username = String.Empty;
                logon_domain = String.Empty;
                groups = new List<string>();
                eventType = LOG_EVENT_TYPE.LOG_EVENT_UNKNOWN;
            }

            /// <summary>
            /// Each group is followed by "\n", so a non-empty group list puts line breaks inside
            /// the returned string, including one right before ", event:".
            /// </summary>
            public override string ToString()
            {
                string groupInfo = "";
                foreach (string entry in groups)
                {
                    groupInfo += entry;
                    groupInfo += "\n";
                }
                return String.Format("IP:{0}, user:{1}, domain:{2}, groups:{3}, event:{4}",
                    this.IP, this.username, this.logon_domain, groupInfo, Enum.GetName(typeof(LOG_EVENT_TYPE),this.eventType));
            }
        }

		/// <summary>
		/// Returns null when no "N=" block exists or when parsing throws. A block adds a user only
		/// if it has non-empty IP, user and domain values.
		/// </summary>
		public ServerInfo getServerInfo() {

			try
			{
				// Build an index array for all the responses from the server. 
				List<int> indexArray = new List<int>();
				int i;
				// Records where each "N=" block starts. With seven tokens and "N=" at 0 and 4,
				// indexArray is [0, 4].
				for (i = 0; i < cmdArray.Length; i++) {
					if (cmdArray[i].StartsWith("N=")) {
						indexArray.Add(i);
					}
				}

				// If there are no responses, return null.
				int nResponses = indexArray.Count;
				if (nResponses == 0)
				{
					return null;
				}

				// A two dimentional array, yeah...
				string[][] responseArray = new string[nResponses][];

				int nResp = 0;
				for (i = 0; i < indexArray.Count; i++)
				{
					// The beginning of this response
					int start = indexArray[i];
					int nLen = 0;
					if (i != indexArray.Count - 1)
					{
						// Not the last response, is it
						// based on the next response index
						// to calculate the length
						int nlastindex = indexArray[i + 1] - 1;
						// Each block runs up to the token before the next start. For start 0 and
						// next start 4 this gives 3 - 0 + 1 = 4 tokens.
						nLen = nlastindex - start + 1;
					}
					else
					{
						// It is the last response
						// based on the End of the cmdArray
						// to calculate the length
						nLen = cmdArray.Length - start;
					}

					responseArray[nResp] = new string[nLen];

					for (int j = 0; j < nLen; j++)
					{
						responseArray[nResp][j] = cmdArray[start + j];
					}
					nResp++;
				}

				ServerInfo retval = new ServerInfo("0.0.0.0",null);

				for (int nSrv = 0; nSrv < nResponses; nSrv++)
				{

						{
							string[] resp = responseArray[nSrv];

							string IP = "";
							string username = "";
							string domain = "";
							string servername = "";
							string device = null;

							List<String> groups = new List<string>();

							// Starts at 1 because index 0 is the block's "N=" token.
							for (i = 1; i < resp.Length; i++)
							{
								string item = resp[i];
								int index = item.IndexOf('=');
								// Requires at least one character on each side of '='. "=x" and
								// "IP=" are ignored, and only the first '=' splits, so "a=b=c"
								// gives key "a" and value "b=c".
								if ((index > 0) && (index < item.Length - 1))
								{
									string[] variable = { item.Substring(0, index), item.Substring(index + 1) };
									variable[1] = variable[1].Replace("\"", "");

									// The key checks are independent ifs and compare
									// case-sensitively. A repeated key overwrites the earlier
									// value, except "group", which accumulates.
									if (variable[0].Equals("IP"))
									{
										IP = variable[1];
									}
									if (variable[0].Equals("user"))
									{
										username = variable[1];
									}
									if (variable[0].Equals("domain"))
									{
										domain = variable[1];
									}
									if (variable[0].Equals("server"))
									{
										servername = variable[1];
									}

									if (variable[0].Equals("device"))
									{
										device = variable[1];
									}

									if (variable[0].Equals("group"))
									{
										groups.Add(variable[1]);
									}
								}
							}
							if (IP.Length > 0 && username.Length > 0 && domain.Length > 0)
							{
								UserInfo info = new UserInfo();
								info.logon_domain = domain;
								// Falls back to the IP when the block has no server name.
								info.logon_server = String.IsNullOrEmpty(servername) ? IP : servername;
								info.oth_domains = "";
								info.username = username;
								info.groups = groups;
								info.servername = IP;
								if (!String.IsNullOrEmpty(device))
								{
									info.device = device;
								}

								retval.users.Add(info);

								// Users with no groups appear in both users and users_noGroup;
								// users_noGroup stays null until the first such user.
								if (0 == groups.Count)
								{
									if (null == retval.users_noGroup)
										retval.users_noGroup = new List<UserInfo>();
									retval.users_noGroup.Add(info);
								}

								retval.IP = IP;
							}
						}

					}

				// Builds a follow-up "get user <IP>" command from the final IP, which may be the
				// placeholder when no user was accepted.
				retval.myCommand = new MyCommand("get user " + retval.IP);
				retval.isSSOClientAvailable = true;
				retval.isRequestPending = true;

				return retval;
			}
			catch (Exception ex)
			{
				JALSAVEL.log("Exception occurred in getServerInfo, exp={0}", ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Unlike getServerInfo, returns a non-null object when there is no "N=" block. It returns
		/// null only when an exception is caught.
		/// </summary>
		public GetVersionResponse getVersionResponse() {
			GetVersionResponse retval = new GetVersionResponse();

			try
			{
				// Build an index array for all the responses from the server. 
				List<int> indexArray = new List<int>();
				int i;
				for (i = 0; i < cmdArray.Length; i++)
				{
					if (cmdArray[i].StartsWith("N="))
					{
						indexArray.Add(i);
					}
				}

				// If there are no responses, return null.
				int nResponses = indexArray.Count;
				if (nResponses == 0)
				{
					// Server could only respond error when there is no server response at all.
					if (cmdArray.Length > 0)
					{
						retval.isResponseError = true;
						retval.errorResponse = cmdArray[cmdArray.Length - 1];
					}
					return retval;
				}

				// A two dimentional array, yeah...
				string[][] responseArray = new string[nResponses][];

				int nResp = 0;
				for (i = 0; i < indexArray.Count; i++)
				{
					// The beginning of this response
					int start = indexArray[i];
					int nLen = 0;
					if (i != indexArray.Count - 1)
					{
						// Not the last response, is it
						// based on the next response index
						// to calculate the length
						int nlastindex = indexArray[i + 1] - 1;
						nLen = nlastindex - start + 1;
					}
					else
					{
						// It is the last response
						// based on the End of the cmdArray
						// to calculate the length
						nLen = cmdArray.Length - start;
					}

					responseArray[nResp] = new string[nLen];

					for (int j = 0; j < nLen; j++)
					{
						responseArray[nResp][j] = cmdArray[start + j];
					}
					nResp++;
				}

				// Only the first block is read; any later blocks are sliced but ignored.
				string[] resp = responseArray[0];

				for (i = 1; i < resp.Length; i++)
				{
					string item = resp[i];
					int index = item.IndexOf('=');
					if ((index > 0) && (index < item.Length - 1))
					{
						string[] variable = { item.Substring(0, index), item.Substring(index + 1) };
						variable[1] = variable[1].Replace("\"", "");

						if (variable[0].Equals("IP"))
						{
							retval.IP = variable[1];
						}
						if (variable[0].Equals("product"))
						{
							retval.product = variable[1];
						}
						if (variable[0].Equals("version"))
						{
							retval.version = variable[1];
						}

						if (variable[0].Equals("build"))
						{
							retval.build = variable[1];
						}
						if (variable[0].Equals("OS"))
						{
							retval.OS = variable[1];
						}

						// An ERROR key stops parsing, so fields after it in the block keep their
						// defaults.
						if (variable[0].Equals("ERROR"))
						{
							retval.errorResponse = variable[1];
							retval.isResponseError = true;
							break;
						}
					}
				}
				return retval;
			}
			catch (Exception ex)
			{
				JALSAVEL.log("Exception occurred in getVersionResponse, exp={0}", ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Returns null unless IP and user are non-empty and TYPE is exactly "logon" or "logoff";
		/// domain may be empty. Any exception also yields null.
		/// </summary>
		public LOG_EVENT_INFO getLogEventInfo()
		{
			LOG_EVENT_INFO loginfo = new LOG_EVENT_INFO();
			try
			{
				string IP = "";
				string username = "";
				string logon_domain = "";
				List<String> groupAry = new List<string>();

				LOG_EVENT_TYPE type = LOG_EVENT_TYPE.LOG_EVENT_UNKNOWN;
				// We parse the log event response
				for (int i = 2; i < cmdArray.Length; i++)
				{
					string item = cmdArray[i];
					int index = item.IndexOf('=');
					if ((index > 0) && (index < item.Length - 1))
					{
						string[] variable = { item.Substring(0, index), item.Substring(index + 1) };
						variable[1] = variable[1].Replace("\"", "");

						if (variable[0].Equals("IP"))
						{
							IP = variable[1];
						}
						else if (variable[0].Equals("user"))
						{
							username = variable[1];
						}
						else if (variable[0].Equals("domain"))
						{
							logon_domain = variable[1];
						}
						else if (variable[0].Equals("TYPE"))
						{
							if (variable[1].Equals("logon"))
							{
								type = LOG_EVENT_TYPE.LOG_EVENT_LOGON;
							}
							else if (variable[1].Equals("logoff"))
							{
								type = LOG_EVENT_TYPE.LOG_EVENT_LOGOFF;
							}
							else
							{
								// A later TYPE token with any other value resets the type, so the
								// last TYPE seen decides.
								type = LOG_EVENT_TYPE.LOG_EVENT_UNKNOWN;
							}
						}
						else if (variable[0].Equals("group"))
						{
							groupAry.Add(variable[1]);
						}
					}
				}
				if ((IP.Length == 0) || (username.Length == 0) || (type == LOG_EVENT_TYPE.LOG_EVENT_UNKNOWN)) {
					loginfo = null;
				}
				else
				{
					loginfo.IP = IP;
					loginfo.username = username;
					loginfo.logon_domain = logon_domain;
					loginfo.groups = groupAry;
					loginfo.eventType = type;
				}
			}
			catch (Exception)
			{
				loginfo = null;
			}
			return loginfo;
		}

		/// <summary>
		/// Returns LOG_EVENT_UNKNOWN whenever getLogEventInfo returns null, which is also the case
		/// when parsing failed.
		/// </summary>
		public LOG_EVENT_TYPE getLogEventType()
		{
			LOG_EVENT_TYPE retval = LOG_EVENT_TYPE.LOG_EVENT_UNKNOWN;
			LOG_EVENT_INFO info = getLogEventInfo();
			if (info != null)
			{
				retval = info.eventType;
			}
			return retval;
		}

		/// <summary>
		/// Matching is case-sensitive on the leading tokens, and branch order matters. "set
		/// keep-alive" is matched before the general "set" branch, and the "set" and "get" branches
		/// need at least three tokens, so "get version" alone stays CMD_UNKNOWN.
		/// </summary>
		public COMMAND_TYPE getCommandType()
		{
			COMMAND_TYPE retval = COMMAND_TYPE.CMD_UNKNOWN;
			try
			{
				if (cmdArray.Length == 0) {
					return retval;
				}
				if (cmdArray[0].Equals("quit"))
				{
					retval = COMMAND_TYPE.CMD_QUIT;
				}
				else if (cmdArray[0].Equals("set") && cmdArray[1].Equals("keep-alive"))
				{
					retval = COMMAND_TYPE.CMD_SET_KEEPALIVE;
				}
				else if (cmdArray[0].Equals("keep") && cmdArray[1].Equals("alive"))
				{
					retval = COMMAND_TYPE.CMD_KEEP_ALIVE;
				}
				else if (cmdArray[0].Equals("admd") && cmdArray[1].Equals("connected"))
				{
					retval = COMMAND_TYPE.CMD_ADMD_CONNECTED;
				}
				else if (cmdArray[0].Equals("admd") && cmdArray[1].Equals("disconnected"))
				{
					retval = COMMAND_TYPE.CMD_ADMD_DISCONNECTED;
				}
				else if (cmdArray[0].Equals("set") && cmdArray.Length > 2)
				{
					if (cmdArray[1].Equals("domain"))
					{
						retval = COMMAND_TYPE.CMD_SET_DOMAIN;
					}
					else if (cmdArray[1].Equals("clear") && cmdArray[2].Equals("cache") && cmdArray[3].Equals("on"))
					{
						retval = COMMAND_TYPE.CMD_SET_CLEAR_CACHE_ON;
					}
					else if (cmdArray[1].Equals("clear") && cmdArray[2].Equals("cache") && cmdArray[3].Equals("off"))
					{
						retval = COMMAND_TYPE.CMD_SET_CLEAR_CACHE_OFF;
					}
					else if (cmdArray[1].Equals("API_version2"))
					{
						retval = COMMAND_TYPE.CMD_SET_API_VERSION2;
					} 
					else if (cmdArray[1].Equals("debug"))
					{
						if (cmdArray[2].Equals("on"))
						{
							retval = COMMAND_TYPE.CMD_SET_DEBUG_ON;
						}
						else if (cmdArray[2].Equals("off"))
						{
							retval = COMMAND_TYPE.CMD_SET_DEBUG_OFF;
						}
						else
						{
							retval = COMMAND_TYPE.CMD_UNKNOWN;
						}

					}
					else if (cmdArray[1].Equals("interval"))
					{
						retval = COMMAND_TYPE.CMD_SET_INTERVAL;
					}
				}
				else if (cmdArray[0].Equals("get") && cmdArray.Length > 2)
				{
					if (cmdArray[1].Equals("user"))
					{
						retval = COMMAND_TYPE.CMD_GET_USER;
					}
					else if (cmdArray[1].Equals("version"))
					{
						retval = COMMAND_TYPE.CMD_GET_VERSION;
					}
					else if (cmdArray[1].Equals("log"))
					{
						retval = COMMAND_TYPE.CMD_GET_LOG;
					}
					else if (cmdArray[1].Equals("clear"))
					{
						retval = COMMAND_TYPE.CMD_GET_CLEAR_CACHE_STATUS;
					}
					else if (cmdArray[1].Equals("elm"))
					{
						retval = COMMAND_TYPE.CMD_GET_ELM_DEBUG_STATUS;
					}
				}
				else if (cmdArray[0].Equals("reset"))
				{
					retval = COMMAND_TYPE.CMD_RESET;
				}
				else if (cmdArray[0].Equals("log") && cmdArray[1].Equals("off"))
				{
					retval = COMMAND_TYPE.CMD_LOG_OFF;
				}
			}
			catch (Exception)
			{
			}
			return retval;
		}

    }
}
