/*
 * Handles command traffic for one client connection: outgoing commands get an "async-..." header,
 * and received text is split into lines and parsed. runCommand works out the command type and
 * picks a sequence number, appends a newline, inserts the header fields (command mark, sequence
 * number, CommandSettings, connection number) and writes the line. getCommandParamsFromMark,
 * getCommandPriorityMark and parseOutQueryPriorityFromPrioritySettings pack and unpack pieces of
 * that header. processReceivedResponse fills lineBuffer and lineIndex, which persist between
 * calls, and passes each finished line to parseResponse. isDomainMatched and canQueryLDAP check
 * users' domains and groups against the parent service's filter, AD list and forced LDAP groups.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Net.Sockets;
using System.Text;
using System.Xml.Serialization;
using System.Management;
using System.DirectoryServices;
using System.Globalization;
using types_namespace;
using structs_namespace;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {
        public partial class SSOClientConnection
        {
            private bool getCommandParamsFromMark(string strCommandMark, out SSOClientResponse.COMMAND_TYPE cmdType, out string IP, out string PrioritySettings, out uint connection_no)
            {
                // Defaults are set before any check, so callers get these values whenever the
                // method returns false.
                cmdType = SSOClientResponse.COMMAND_TYPE.CMD_UNKNOWN;
                IP = "";
                PrioritySettings = "00";
                connection_no = 0;
                if (strCommandMark.Length == 0)
                {
                    return false;
                }
                string[] components = strCommandMark.Split('-');
                // Both fewer and more than six parts are rejected; no field is read unless the
                // count is exact.
                if (components.Length != 6)
                {
                    return false;
                }
                string s_cmd = components[2];
                if (s_cmd == "000A")
                {
                    cmdType = SSOClientResponse.COMMAND_TYPE.CMD_GET_USER;
                }
                else if (s_cmd == "000G")
                {
                    cmdType = SSOClientResponse.COMMAND_TYPE.CMD_GET_VERSION;
                }
                else if (s_cmd == "000B")
                {
                    cmdType = SSOClientResponse.COMMAND_TYPE.CMD_SET_DOMAIN;
                }
                else if (s_cmd == "000C")
                {
                    cmdType = SSOClientResponse.COMMAND_TYPE.CMD_SET_DEBUG_ON;
                }
                else if (s_cmd == "000D")
                {
                    cmdType = SSOClientResponse.COMMAND_TYPE.CMD_SET_DEBUG_OFF;
                }
                else if (s_cmd == "000J")
                {
                    cmdType = SSOClientResponse.COMMAND_TYPE.CMD_SET_CLEAR_CACHE_ON;
                }
                else if (s_cmd == "000K")
                {
                    cmdType = SSOClientResponse.COMMAND_TYPE.CMD_SET_CLEAR_CACHE_OFF;
                }
                else if (s_cmd == "000L")
                {
                    cmdType = SSOClientResponse.COMMAND_TYPE.CMD_ADMD_CONNECTED;
                }
                else if (s_cmd == "000M")
                {
                    cmdType = SSOClientResponse.COMMAND_TYPE.CMD_ADMD_DISCONNECTED;
                }
                else if (s_cmd == "000P")
                {
                    cmdType = SSOClientResponse.COMMAND_TYPE.CMD_GET_CLEAR_CACHE_STATUS;
                }
                else if (s_cmd == "000R")
                {
                    cmdType = SSOClientResponse.COMMAND_TYPE.CMD_SET_API_VERSION2;
                }
                else if (s_cmd == "000Q")
                {
                    cmdType = SSOClientResponse.COMMAND_TYPE.CMD_GET_ELM_DEBUG_STATUS;
                }
                else if (s_cmd == "000N")
                {
                    cmdType = SSOClientResponse.COMMAND_TYPE.CMD_SET_KEEPALIVE;
                }
                else if (s_cmd == "000O")
                {
                    cmdType = SSOClientResponse.COMMAND_TYPE.CMD_KEEP_ALIVE;
                }
                else if (s_cmd == "000E")
                {
                    cmdType = SSOClientResponse.COMMAND_TYPE.CMD_QUIT;
                }
                else if (s_cmd == "000F")
                {
                    cmdType = SSOClientResponse.COMMAND_TYPE.CMD_EVENT;
                }
                else if (s_cmd == "000H")
                {
                    cmdType = SSOClientResponse.COMMAND_TYPE.CMD_RESET;
                }
                else if (s_cmd == "000I")
                {
                    cmdType = SSOClientResponse.COMMAND_TYPE.CMD_GET_LOG;
                }
                else if (s_cmd == "FFFF")
                {
                    cmdType = SSOClientResponse.COMMAND_TYPE.CMD_UNKNOWN;
                }
                else
                {
                    cmdType = SSOClientResponse.COMMAND_TYPE.CMD_UNKNOWN;
                }
                IP = components[3];
                PrioritySettings = components[4];
                // The last part must be a plain unsigned decimal number. Otherwise Convert throws
                // FormatException or OverflowException, and the exception leaves this method.
                connection_no = Convert.ToUInt32(components[5]);

                return true;
            }

            /// <summary>
            /// Builds the two-character priority settings field: the enum's numeric value followed
            /// by a reserved "0". A priority with value 2 becomes "20", which
            /// parseOutQueryPriorityFromPrioritySettings turns back into priority 2. Values of 10
            /// or more, or below zero, produce a longer string that the parser rejects.
            /// </summary>
            public static string getCommandPriorityMark(GetUserCommandParams param)
            {
                return ((int)param.query_priority).ToString() + "0";
            }

            /// <summary>
            /// Reverses getCommandPriorityMark. Only the first character is read, as a decimal
            /// digit. The second character is ignored, and reserved is always returned as "0".
            /// </summary>
            public static bool parseOutQueryPriorityFromPrioritySettings(string prioritySettings, out SSOAgentContactsPriority query_priority, out string reserved)
            {
                query_priority = SSOAgentContactsPriority.UNSET_PRIORITY;
                reserved = "0";

                // When the length is wrong, the method returns false and query_priority stays
                // UNSET_PRIORITY.
                if (prioritySettings.Length != 2)
                {
                    return false;
                }

                // A non-digit first character makes Convert.ToInt32 throw. The digit is cast
                // without checking that it names a defined enum member.
                query_priority = (SSOAgentContactsPriority)Convert.ToInt32(prioritySettings.Substring(0, 1));

                return true;
            }
            /// <summary>
            /// Decides whether a NetBIOS domain is accepted. On a domain-joined machine, a name
            /// passes unless a non-empty domainFilter does not contain it and it also differs from
            /// this computer's own domain. Otherwise, the name must match an entry in
            /// parent.ADList.
            /// </summary>
            private bool isDomainMatched(string NetbiosDomain)
            {
                bool foundMatch = false;

                // This condition holds for any non-null string, so an empty name also goes through
                // the checks below.
                if (NetbiosDomain.Length >= 0)
                {
                    if (isLocalDomainMember)
                    {
                        foundMatch = true;

                        // A fixed culture makes the uppercasing below the same on any machine
                        // locale.
                        CultureInfo ci = new System.Globalization.CultureInfo("en-US");
                        // Contains is a substring test on the whole filter string. With filter
                        // "CORP,SALES", the name "sales" matches, and so does the fragment "ALE".
                        if (parent.domainFilter.Length > 0 && (!(parent.domainFilter.ToUpper(ci)).Contains(NetbiosDomain.ToUpper(ci)))
                            && (!parent.thisComputersNetBIOSDomain.Equals(NetbiosDomain, StringComparison.OrdinalIgnoreCase)))
                        {
                            foundMatch = false;
                        }
                    }
                    else
                    {
                        // ADList is locked for the whole search, so the parent's list is read as
                        // one consistent snapshot.
                        lock (parent.ADList)
                        {
                            // A probe ADInfo carries the name, and its findMatchByNetbiosDomain
                            // method serves as the FindIndex predicate.
                            ADInfo c = new ADInfo();
                            c.NetbiosDomain = NetbiosDomain;
                            if (parent.ADList.FindIndex(c.findMatchByNetbiosDomain) >= 0)
                            {
                                foundMatch = true;
                            }
                        }
                    }
                }
                return foundMatch;
            }

            /// <summary>
            /// Returns true only when forced LDAP groups are configured, users exist, the first
            /// user's domain is accepted, and either some user's group entry matches a configured
            /// group or a user with no groups is reached first. Users are scanned in order.
            /// Example: for the configured group "Admins", the entry "CN=Admins," matches, but
            /// "CN=Admins,OU=X" does not.
            /// </summary>
            private bool canQueryLDAP(ServerInfo si)
            {
                bool foundGroupInsideEvent = false;

                // Everything up to the next if statement only logs and does not affect the result.
                JALSAVEL.log("canQueryLDAP m_forcedLDAPGroups count {0}", parent.m_forcedLDAPGroups.Count);

                if (si.users != null)
                {
                    JALSAVEL.log("canQueryLDAP si.users count {0}", si.users.Count);

                    if (si.users.Count > 0 && isDomainMatched(si.users[0].logon_domain))
                    {
                        JALSAVEL.log("canQueryLDAP si.users[0].logon_domain matched {0}", si.users[0].logon_domain);
                    }
                    else
                    {
                        JALSAVEL.log("canQueryLDAP si.users[0].logon_domain does not match");
                    }
                }
                else
                {
                    JALSAVEL.log("canQueryLDAP si.users does not exist");
                }

                // Only the first user's logon_domain is checked against the domain rules, even
                // though the loop below looks at every user.
                if (parent.m_forcedLDAPGroups.Count > 0 && si.users != null && si.users.Count > 0 && isDomainMatched(si.users[0].logon_domain))
                {
                    for (int i = 0; i < si.users.Count; i++)
                    {
                        UserInfo u = si.users[i];

                        if (u.groups.Count > 0)
                        {
                            foreach (string config_group in parent.m_forcedLDAPGroups)
                            {
                                JALSAVEL.log("canQueryLDAP ini group '{0}'", config_group);

                                foreach (string event_group in u.groups)
                                {
                                    JALSAVEL.log("canQueryLDAP event group '{0}'", event_group);

                                    // This is a full, case-insensitive equality against "CN=" +
                                    // group + ",", not a prefix test. The flag is overwritten on
                                    // each comparison, so only the break keeps a match.
                                    foundGroupInsideEvent = event_group.Equals("CN=" + config_group + ",", StringComparison.OrdinalIgnoreCase);

                                    if (foundGroupInsideEvent)
                                    {
                                        JALSAVEL.log("canQueryLDAP matched");
                                        break;
                                    }
                                }

                                if (foundGroupInsideEvent)
                                {
                                    break;
                                }
                            }

                            if (foundGroupInsideEvent)
                            {
                                break;
                            }
                        }
                        else
                        {
                            // A user whose groups list is empty ends the scan with true, even if
                            // earlier users had groups that matched nothing.
                            foundGroupInsideEvent = true;

                            break;
                        }
                    }
                }

                return foundGroupInsideEvent;
            }

            /// <summary>
            /// Adds a header to a command and writes it to the connection. Returns MyCommandOk only
            /// when the write completes; returns 0 for types that are not sent, for malformed
            /// prefixed commands, and when any exception is caught. The header order is mark,
            /// sequence, settings and connection number, the same six-part layout that
            /// getCommandParamsFromMark splits.
            /// </summary>
            public int runCommand(MyCommand cmd, UInt32 connection_no)
            {
                // Keep-alive traffic is left out of the log to avoid flooding it.
                if (!cmd.originalCommand.Contains("keep alive"))
                {
                    JALSAVEL.log("{0} Dispatch command '{1}' to {2}: {3}", class_info_.class_name, cmd.originalCommand, class_info_.type.ToString(), IP);
                }
                MyCommand outCmd = new MyCommand(cmd.originalCommand);
                int result = 0;
                // The type comes from parsing the command text through SSOClientResponse, not from
                // the MyCommand object itself.
                SSOClientResponse.COMMAND_TYPE cmdType = new SSOClientResponse(outCmd.originalCommand).getCommandType();

                try
                {
                    string sequence_no = "xx"; // if there is no sequence number, put "xx" in the place of seq

                    if (cmdType == SSOClientResponse.COMMAND_TYPE.CMD_UNKNOWN
                        || cmdType == SSOClientResponse.COMMAND_TYPE.CMD_GET_VERSION
                        || cmdType == SSOClientResponse.COMMAND_TYPE.CMD_GET_LOG
                        || cmdType == SSOClientResponse.COMMAND_TYPE.CMD_LOG_OFF
                        || cmdType == SSOClientResponse.COMMAND_TYPE.CMD_SET_INTERVAL
                        )
                    {
                        // For these types, the third token of cmdArray is used as the sequence
                        // number when it exists.
                        sequence_no = cmd.cmdArray.Length > 2 ? cmd.cmdArray[2] : "xx";
                    }

                    // CMD_GET_USER and CMD_EVENT are not in this list, so they fall through to the
                    // "Unknown command" branch and are not written.
                    if (cmdType == SSOClientResponse.COMMAND_TYPE.CMD_QUIT ||
                        cmdType == SSOClientResponse.COMMAND_TYPE.CMD_SET_DOMAIN ||
                        cmdType == SSOClientResponse.COMMAND_TYPE.CMD_UNKNOWN ||
                        cmdType == SSOClientResponse.COMMAND_TYPE.CMD_GET_VERSION ||
                        cmdType == SSOClientResponse.COMMAND_TYPE.CMD_SET_DEBUG_ON ||
                        cmdType == SSOClientResponse.COMMAND_TYPE.CMD_SET_DEBUG_OFF ||
                        cmdType == SSOClientResponse.COMMAND_TYPE.CMD_RESET ||
                        cmdType == SSOClientResponse.COMMAND_TYPE.CMD_LOG_OFF ||
                        cmdType == SSOClientResponse.COMMAND_TYPE.CMD_SET_CLEAR_CACHE_ON ||
                        cmdType == SSOClientResponse.COMMAND_TYPE.CMD_SET_CLEAR_CACHE_OFF ||
                        cmdType == SSOClientResponse.COMMAND_TYPE.CMD_ADMD_DISCONNECTED ||
                        cmdType == SSOClientResponse.COMMAND_TYPE.CMD_ADMD_CONNECTED ||
                        cmdType == SSOClientResponse.COMMAND_TYPE.CMD_SET_KEEPALIVE ||
                        cmdType == SSOClientResponse.COMMAND_TYPE.CMD_KEEP_ALIVE ||
                        cmdType == SSOClientResponse.COMMAND_TYPE.CMD_GET_CLEAR_CACHE_STATUS ||
                        cmdType == SSOClientResponse.COMMAND_TYPE.CMD_SET_API_VERSION2 ||
                        cmdType == SSOClientResponse.COMMAND_TYPE.CMD_GET_ELM_DEBUG_STATUS ||
                        cmdType == SSOClientResponse.COMMAND_TYPE.CMD_SET_INTERVAL
                        )
                    {
                        int rawCmdLen = outCmd.originalCommand.Length;

                        // The newline is added before the header is inserted. The header goes at
                        // the front, so the line still ends with exactly one terminator.
                        if (rawCmdLen > 0 && outCmd.originalCommand[rawCmdLen - 1] != '\n')
                        {
                            outCmd.originalCommand = outCmd.originalCommand + "\n";
                        }
                        string commandMark = getCommandMarkFromType(cmdType);
                        if (outCmd.asyncPrefix == null)
                        {
                            // With mark 000G, sequence "5", settings "20" and connection 3, the
                            // text "get version 5\n" becomes "async-0000-000G-5-20-3 get version
                            // 5\n".
                            outCmd.originalCommand = string.Format("async-0000-{0}-{1}-{2}-{3} {4}",
                            commandMark,
                            sequence_no,
                            cmd.CommandSettings,
                            connection_no,
                            outCmd.originalCommand);
                        }
                        else
                        {
                            string[] prefixParts = outCmd.asyncPrefix.Split('-');
                            // A two-part prefix means the command's first word is an async ID. The
                            // header fields are inserted between that ID and the rest of the text.
                            if (prefixParts.Length == 2)
                            {
                                int firstSpaceIndex = outCmd.originalCommand.IndexOf(' ');
                                int cmdlen = outCmd.originalCommand.Length;
                                // A command with no space has no body after the ID, so it is
                                // logged and the method returns 0 without writing.
                                if (firstSpaceIndex == -1 || cmdlen == 0)
                                {
                                    JALSAVEL.log("{0}Invalid command '{1}'", "[All CMDs Agent Received] ", outCmd.originalCommand);
                                    return 0;
                                }
                                string asyncID = outCmd.originalCommand.Substring(0, firstSpaceIndex);
                                string actualStr = outCmd.originalCommand.Substring(firstSpaceIndex + 1);
                                // Example: "async-12 get version\n" becomes
                                // "async-12-<mark>-<seq>-<settings>-<conn> get version\n".
                                outCmd.originalCommand = string.Format("{0}-{1}-{2}-{3}-{4} {5}", asyncID, commandMark, sequence_no, cmd.CommandSettings, connection_no, actualStr);
                            }
                            else if (prefixParts.Length == 6)
                            {
                                //do nothing;
                            }
                            else
                            {
                                // The command stays unchanged and still reaches the write below.
                                JALSAVEL.log("{0}Discarded the unknown command '{1}'", "[All CMDs Agent Received] ", outCmd.originalCommand);
                            }
                        }
                        SSOClientNsWriteLine(outCmd.originalCommand);
                        // result is set only after the write. An exception in the write leaves 0.
                        result = (int)MyCommandResponse.MyCommandOk;
                    }
                    else
                    {
                        // The command is not written, and result stays 0.
                        JALSAVEL.log("{0}Unknown command '{1}' to {2} {3}",
                            "[All CMDs Agent Received] ",
                            outCmd.originalCommand,
                            class_info_.class_name,
                            IP);
                    }
                }
                catch (Exception e)
                {
                    // The exception's message is logged and the method returns 0, the same value
                    // as for a command that was not sent.
                    JALSAVEL.log("{0}Exception occurred in runCommand, exp={1}", "[All CMDs Agent Received] ", e.Message);
                }

                return result;
            }
            /// <summary>
            /// Feeds received text into the connection's line assembler. Each complete line becomes
            /// an SSOClientResponse, tagged with the sender's IP and port, and goes to
            /// parseResponse.
            /// </summary>
            public void processReceivedResponse(Commands Command)
            {
                {
                    string cmd = Command.strCommand;


                    // Null or empty input returns at once and leaves any partial line in
                    // lineBuffer unchanged.
                    if (String.IsNullOrEmpty(cmd))
                    {
                        JALSAVEL.log("{0}Command is empty, return normally", "[All CMDs Agent Received] ");
                        return;
                    }
                    try
                    {
                        // Working on UTF-8 bytes lets a multi-byte character split across calls be
                        // rebuilt, because the line is decoded only once it is complete.
                        Byte[] bytes = System.Text.Encoding.UTF8.GetBytes(cmd);
                        int i = 0;
                        int count = bytes.Length;
                        while (i < count)
                        {
                            int b = bytes[i++];

                            if (b == 10 || b == 13)
                            {
                                // Bytes collect in lineBuffer across calls, so a line split over two
                                // calls is joined here. CR and LF both end a line, and a CRLF pair
                                // yields one response because the second terminator finds lineIndex
                                // at 0. Empty lines are never parsed.
                                if (lineIndex > 0)
                                {
                                    string line = System.Text.Encoding.UTF8.GetString(lineBuffer, 0, lineIndex);
                                    lineIndex = 0;
                                    // parseResponse runs synchronously for each line, before the
                                    // next byte is read.
                                    SSOClientResponse response = new SSOClientResponse(line);
                                    response.providerIP = Command.strIP;
                                    response.providerPort = Command.port;
                                    parseResponse(response);
                                }
                            }
                            else if (b == 8) // Ascii value for 'backspace'.
                            {
                                if (lineIndex > 0)
                                    --lineIndex;
                            }
                            else
                            {
                                // When the buffer is full, the collected bytes and the current
                                // byte are dropped. The bytes after it start a new line, which can
                                // be the tail end of the dropped one.
                                if (lineIndex < lineBuffer.Length)
                                    lineBuffer[lineIndex++] = (Byte)b;
                                else
                                {
                                    lineIndex = 0;
                                    JALSAVEL.log("{0}ERROR:Ignoring data - buffer overflow", "[All CMDs Agent Received] ");
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception, including one from parseResponse, stops processing of the
                        // remaining bytes in this call. Whatever lineBuffer already holds is kept
                        // for the next call.
                        JALSAVEL.log("{0}Exception occurred in processReceivedResponse, exp={1}", "[All CMDs Agent Received] ", e.Message);
                    }
                }
            }

            /// <summary>
            /// When a command fails for some reason, agent is sends the error string to service in the format "c_isq=xxxxx". 
            /// This function removes the "c_isq=" from the returned string.
            /// </summary>
            /// <param name="cmdstr">Error string received from agent</param>
            /// <returns>Error description string</returns>
            private string extractErrorDescription(string cmdstr)
            {
                // This default is returned when the string has no '='.
                string description = "response string format error";
                int n = cmdstr.IndexOf("=");

                // Format "c_isq=1234"
                if (-1 == n) return description;
                // Everything after the first '=' is kept: "c_isq=1234" gives "1234", and "a=b=c"
                // gives "b=c". A trailing '=' gives an empty string.
                description = cmdstr.Remove(0, n + 1);

                return description;
            }
        }
    }
}
