/*
 * Loads and maintains the service's runtime state: the domain list, user accounts, event log and
 * Exchange monitor lists, the command priority order, and a per-IP cache of logon lookup results.
 * The loaders read XML files from the executable's directory and decrypt them in place. They then
 * rebuild the shared lists while holding each list's lock, and fall back to empty lists or
 * built-in defaults when a file is absent. loadLocalDomainSettings and loadLocalMonitors merge the
 * machine's own domain and monitors into lists that were loaded earlier. AddOrReplaceServers
 * compares each new lookup result for an IP with the cached one to decide whether logon or logoff
 * events go to the connections that OnConnected registers in mctsList.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Threading;
using Constants;
using des_namespace;
using System.Xml;
using System.DirectoryServices;
using System.Net.Sockets;
using types_namespace;
using System.Diagnostics;
using priority_settings_namespace;

namespace jalsavel
{
    public partial class JALSAVEL : System.ServiceProcess.ServiceBase
    {
        /// <summary>
        /// It is said we could not get the real domain name of a logon user. 
        /// It is possible a logon user from another security domain, then sso agent can not resolve the domain name unless
        /// manually configure to AD list of an SSO GUI tool
        /// This function is to workaround this problem, we actually know the domain name where an SSOAgent locates
        /// </summary>
        public void loadLocalDomainSettings()
        {
            // The candidate entry serves two purposes: its predicates are the match keys for the
            // two searches below, and it becomes the new list entry when neither search finds
            // anything.
            ADInfo adinfo = new ADInfo();
            adinfo.isLocalDomain = true;
            // Lowercasing with a fixed en-US culture makes the stored name independent of the
            // culture the service happens to run under.
            adinfo.DomainName = thisComputersDomain_ADFormat.ToLower(new System.Globalization.CultureInfo("en-US"));
            adinfo.NetbiosDomain = thisComputersNetBIOSDomain;
            adinfo.IP = "localhost";
            adinfo.port = 389;
            adinfo.s_dn_type = (int)Constant.DN_TYPE.DN;
            // The DN is built from thisComputersDomain, not from the lowercased AD-format name
            // used for DomainName above.
            adinfo.s_dn_string = "CN=locallogon,CN=Users," + thisComputersDomain;
            adinfo.s_dn = new ADInfo.SearchDN(adinfo);

            // All matching and updating happen under the ADList lock, the same lock
            // getADDomainFromNetbiosDomain takes when it reads this list.
            lock (ADList)
            {
                bool isMatch = false;
                bool isMatchByADDomain = false;
                // The NetBIOS match is tried first and the domain-name match only when it fails.
                // At most one existing entry is therefore updated.
                int index = ADList.FindIndex(adinfo.findMatchByNetbiosDomain);
                if (index >= 0)
                {
                    isMatch = true;
                    log("{0}Found user registered local domain info on SSO GUI Tool from checking NetBIOS domain name", "[SSOAgent Initialize Or Uninitialize] ");
                    ADInfo ad = ADList[index];
                    // An entry already marked local is left alone, so repeated calls neither log
                    // again nor overwrite it.
                    if (!ad.isLocalDomain)
                    {
                        ad.isLocalDomain = true;
                        ad.isUserConfiguredForLocalDomain = true;
                        // A difference in case alone does not count as a mismatch. Otherwise the
                        // machine's own lowercased domain name replaces the configured one.
                        if (!ad.DomainName.Equals(adinfo.DomainName, StringComparison.OrdinalIgnoreCase))
                        {
                            log("{0}We trust SSO Agent itself acquired domain info. Update user registered domain: From {1} to {2}", "[SSOAgent Initialize Or Uninitialize] ", ad.DomainName, adinfo.DomainName);
                            ad.DomainName = adinfo.DomainName;
                        }
                    }
                }
                else
                {
                    // This is the fallback search by AD domain name. When it matches, it is the
                    // NetBIOS name that gets corrected instead.
                    index = ADList.FindIndex(adinfo.findMatchByADDomain);
                    if (index >= 0)
                    {
                        isMatchByADDomain = true;
                        log("{0}Found user registered local domain info on SSO GUI Tool from checking domain name", "[SSOAgent Initialize Or Uninitialize] ");
                        ADInfo ad = ADList[index];
                        if (!ad.isLocalDomain)
                        {
                            ad.isLocalDomain = true;
                            ad.isUserConfiguredForLocalDomain = true;
                            if (!ad.NetbiosDomain.Equals(adinfo.NetbiosDomain, StringComparison.OrdinalIgnoreCase))
                            {
                                log("{0}We trust SSO Agent itself acquired domain info. Update user registered NetBIOS domain: From {1} to {2}", "[SSOAgent Initialize Or Uninitialize] ", ad.NetbiosDomain, adinfo.NetbiosDomain);
                                ad.NetbiosDomain = adinfo.NetbiosDomain;
                            }
                        }
                    }
                }

                // The computed entry is appended at the end only when neither search matched. A
                // configured entry, when present, keeps its position.
                if (!isMatch && !isMatchByADDomain)
                {
                    ADList.Add(adinfo);
                }
            }
        }

        /// <summary>
        /// Rebuilds UserCredsList from the named XML file. It returns true on success or when the
        /// file is absent, and false when the Users root is missing or any step throws.
        /// </summary>
        public bool loadUserCreds(string xmlConfig)
        {
            try
            {
                String exePath = getExePath();
                String fileName = exePath + "\\" + xmlConfig;
                // A missing file is not an error. The list is replaced with the built-in accounts
                // and the method reports success.
                if (!File.Exists(fileName))
                {
                    lock (UserCredsList)
                        UserCredsList.Clear();
                    log("{0}User credentials configuration file does not exit. file={1}", "[SSOAgent Initialize Or Uninitialize] ", fileName);
                    log("{0}Launch built-in credentials", "[SSOAgent Initialize Or Uninitialize] ");
                    loadBuiltinUserCreds();
                    return true;
                }

                XmlDocument oDoc = new XmlDocument();
                // With no resolver, the document loader does not fetch external DTDs or entities
                // while parsing.
                oDoc.XmlResolver = null;
                oDoc.PreserveWhitespace = true;
                oDoc.Load(fileName);
                // The key is initialised before the instance is fetched, and the document must be
                // decrypted before any field is read, since the user fields are parsed from the
                // decrypted content.
                DesClass.initKeyInfo(Utils.Constants.DES_KEY, Utils.Constants.DES_IV);
                DesClass dc = DesClass.getInstance();
                dc.Decrypt(oDoc, dc.decryptor, "SAGTKEYNAME");

                // Clearing and refilling happen under one lock hold. The clear runs before the
                // root check, so a file without a Users node leaves the service with no accounts
                // at all.
                lock (UserCredsList)
                {
                    UserCredsList.Clear();

                    XmlNode usersNode = oDoc.SelectSingleNode("Users");
                    if (usersNode == null)
                    {
                        log("{0}No {1} node in configuration file", "[SSOAgent Initialize Or Uninitialize] ", "Users");
                        return false;
                    }

                    foreach (XmlNode userNode in usersNode.ChildNodes)
                    {
                        UserCredsInfo uci = new UserCredsInfo();
                        // Unrecognised child names are ignored. A non-numeric uid, type or right
                        // makes Int32.Parse throw; the outer handler then returns false and keeps
                        // the users added so far.
                        foreach (XmlNode fieldNode in userNode.ChildNodes)
                        {
                            switch (fieldNode.Name)
                            {
                                case "uid": uci.uid = Int32.Parse(fieldNode.InnerText); break;
                                case "name": uci.username = fieldNode.InnerText; break;
                                case "password": uci.password = fieldNode.InnerText; break;
                                case "type": uci.type = Int32.Parse(fieldNode.InnerText); break;
                                case "ADRight": uci.ad_right = Int32.Parse(fieldNode.InnerText); break;
                                case "UserRight": uci.user_right = Int32.Parse(fieldNode.InnerText); break;
                            }
                        }

                        // Duplicate usernames keep the first occurrence. The check works because
                        // the list is being rebuilt under the lock this thread already holds.
                        if (FindUserInCredentials(uci.username))
                        {
                            log("{0}Discard the overlapped user {1}", "[SSOAgent Initialize Or Uninitialize] ", uci.username);
                        }
                        else
                        {
                            UserCredsList.Add(uci);
                        }
                    }
                }
            } catch (Exception e) {
                // Every failure, including load, decryption and parse errors, is logged here and
                // reported as false.
                log("{0}Load user credentials config file exception occurred, msg={1}", "[SSOAgent Initialize Or Uninitialize] ", e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces the whole list with two accounts. Account uid 0 has type 0 and rights 2 for
        /// both AD and users; account uid 1 has type 1 and rights 1 for both.
        /// </summary>
        private void loadBuiltinUserCreds()
        {
            UserCredsInfo uci = new UserCredsInfo();
            uci.uid = 0;
            uci.username = "admin";
            uci.password = "readwrite";
            uci.type = 0;
            uci.ad_right = 2;
            uci.user_right = 2;

            UserCredsInfo uci2 = new UserCredsInfo();
            uci2.uid = 1;
            uci2.username = "status";
            uci2.password = "readonly";
            uci2.type = 1;
            uci2.ad_right = 1;
            uci2.user_right = 1;

            lock (UserCredsList)
            {
                UserCredsList.Clear();
                UserCredsList.Add(uci);
                UserCredsList.Add(uci2);
            }
        }

        /// <summary>
        /// Fills priorityArray in place from the older numeric Priority setting. Only the slots it
        /// reaches are written, so later slots keep whatever the caller stored before.
        /// </summary>
        private void GetPriorityFromSSOV1Configuration(SSOAgentContactsPriority[] priorityArray, int contactsValue, int priorityValue)
        {
            // The index only grows, so the array needs at least three slots. Priority 0 with
            // contacts bit 1 set fills three; priority 1 fills three; every other case fills two.
            int index = 0;
            switch (priorityValue)
            {
                case 0:
                    priorityArray[index++] = SSOAgentContactsPriority.SSOCLIENT;

                    // Trace for priority 0: contacts 1 gives SSOCLIENT, EVENT_LOG_MONITOR,
                    // EXCHANGE_MONITOR. Contacts 0 gives SSOCLIENT, EXCHANGE_MONITOR.
                    if ((contactsValue & 1) == 1)
                    {
                        priorityArray[index++] = SSOAgentContactsPriority.EVENT_LOG_MONITOR;
                    }
                    break;
                case 1:
                    priorityArray[index++] = SSOAgentContactsPriority.EVENT_LOG_MONITOR;
                    priorityArray[index++] = SSOAgentContactsPriority.SSOCLIENT;
                    break;
                default:
                    priorityArray[index++] = SSOAgentContactsPriority.SSOCLIENT;
                    break;
            }

            // The Exchange monitor is appended last in every branch.
            priorityArray[index++] = SSOAgentContactsPriority.EXCHANGE_MONITOR;
        }

        /// <summary>
        /// Rebuilds ELMList and EMList, enableAD and priorityArray from the named XML file. It
        /// returns true on success or a missing file, and false when the Settings root is missing
        /// or anything throws.
        /// </summary>
        public bool loadEventLogMonitors(string xmlConfig)
        {
            // The priority order is reset to the default before the file is examined, so a missing
            // file keeps the default order.
            PrioritySettings ps = new PrioritySettings();
            ps.setPriorityArrayFromPriorityString(ps.DEFAULT_PRIORITY, ref priorityArray);
             
            try
            {
                String exePath = getExePath();
                String fileName = exePath + "\\" + xmlConfig;
                // When the file is missing, both monitor lists are emptied but enableAD keeps its
                // previous value.
                if (!File.Exists(fileName))
                {
                    lock (ELMList)
                    {
                        ELMList.Clear();
                        EMList.Clear();
                    }
                    log("{0}Event Log Monitors configuration file does not exit. file={1}", "[SSOAgent Initialize Or Uninitialize] ", fileName);
                    return true;
                }

                // Both lists are cleared and refilled while only the ELMList lock is held.
                lock (ELMList)
                {
                    ELMList.Clear();
                    EMList.Clear();

                    XmlDocument oDoc = new XmlDocument();
                    oDoc.XmlResolver = null;
                    oDoc.Load(fileName);
                    DesClass.initKeyInfo(Utils.Constants.DES_KEY, Utils.Constants.DES_IV);
                    DesClass dc = DesClass.getInstance();
                    dc.Decrypt(oDoc, dc.decryptor, "SAGTKEYNAME");

                    XmlNode oRootNode = oDoc.SelectSingleNode("Settings");
                    if (oRootNode == null)
                    {
                        log("{0}Did not find the Event Log Monitor root info", "[SSOAgent Initialize Or Uninitialize] ");
                        return false;
                    }


                    XmlNode contactsNode = oRootNode.SelectSingleNode("Contacts");
                    // A Contacts node is required. Without it, InnerText on null throws and the
                    // method returns false, leaving both lists empty.
                    int contactsVal = Convert.ToInt32(contactsNode.InnerText);

                    // AD Mode
                    XmlNode adModeNode = oRootNode.SelectSingleNode("ADMode");
                    // Only the exact text "1" enables AD mode. Any other value, or no ADMode node
                    // at all, disables it.
                    if (adModeNode != null)
                    {
                        enableAD = adModeNode.InnerText.Equals("1");
                        log("{0}: AD Mode is {1} in ELM configuration", "[SSOAgent Initialize Or Uninitialize] ", adModeNode.InnerText);
                    }
                    else
                    {
                        enableAD = false;
                        log("{0}: AD Mode does not exist in ELM configuration (default=disabled)", "[SSOAgent Initialize Or Uninitialize] ");
                    }

                    XmlNode versionNode = oRootNode.SelectSingleNode("Version");
                    // Only the presence of a Version node is tested; its content is never read.
                    if (versionNode == null)
                    {
                        // we treat this kind of configuration file is generated by previous version SSO Agent, and compatible parse
                        log("{0}: found SSO previous version configuration file", "[SSOAgent Initialize Or Uninitialize] ");
                        // Bit 2 is dropped from the old-format contacts value before mapping. For
                        // example, contacts 3 becomes 1, which then decides whether the event log
                        // monitor is included when the priority is 0.
                        if ((contactsVal & 2) == 2)
                        {
                            contactsVal &= ~2;
                        }

                        XmlNode priorityNode = oRootNode.SelectSingleNode("Priority");
                        int priorityVal = Convert.ToInt32(priorityNode.InnerText);
                        GetPriorityFromSSOV1Configuration(priorityArray, contactsVal, priorityVal);
                    }
                    else
                    {
                        // New-format files carry the priority as text, which PrioritySettings
                        // parses straight into priorityArray.
                        XmlNode priorityNode = oRootNode.SelectSingleNode("Priority");
                        string priorityStr = priorityNode.InnerText;
                        PrioritySettings ps2 = new PrioritySettings();
                        ps2.setPriorityArrayFromPriorityString(priorityStr, ref priorityArray);
                    }

                    // string.Join over the enum array logs each priority by its enum name.
                    log("{0} Priority for handling command: {1}", "[SSOAgent Initialize Or Uninitialize] ", string.Join(", ", priorityArray));

                    XmlNode eventLogMonitorsNode = oRootNode.SelectSingleNode("ELMS");
                    // An ELMS node is required. If it is absent, the null dereference ends loading
                    // with false after both lists were cleared.
                    XmlNodeList eventLogMonitorList = eventLogMonitorsNode.ChildNodes;
                    foreach (XmlNode eventLogMonitorNode in eventLogMonitorList)
                    {
                        // Each child of ELMS is expected to be an element. The cast throws for any
                        // other node type, and loading then ends with false.
                        XmlElement monitorElement = (XmlElement)eventLogMonitorNode;
                        XmlNodeList childNodeList = monitorElement.ChildNodes;

                        // check type is exchange or not
                        bool bIsExchangeMonitor = false;
                        // This first pass only decides the monitor kind. It stops at the first
                        // Type child whose text is "Exchange Monitor", compared without regard to
                        // case.
                        foreach (XmlNode o_childNode in childNodeList)
                        {
                            switch(o_childNode.Name){
                                case "Type":
                                    if (o_childNode.InnerText.Equals("Exchange Monitor", StringComparison.OrdinalIgnoreCase))
                                        bIsExchangeMonitor = true;
                                    break;
                                default:
                                    break;
                            }
                            if (bIsExchangeMonitor) break;
                        }

                        if (bIsExchangeMonitor)
                        {
                            ExchangeMonitor em = new ExchangeMonitor();
                            // The second pass fills the fields. Interval is read only for Exchange
                            // monitors.
                            foreach (XmlNode childNode in childNodeList)
                            {
                                switch (childNode.Name)
                                {
                                    case "Domain":
                                        em.domain = childNode.InnerText;
                                        break;
                                    case "IP":
                                        em.IP = childNode.InnerText;
                                        break;
                                    case "Type":
                                        em.Type = childNode.InnerText;
                                        break;
                                    case "Interval":
                                        em.sessionCheckInterval = Convert.ToInt32(childNode.InnerText);
                                        break;
                                    default:
                                        break;
                                }

                            }
                            // An Interval that is absent, zero or negative falls back to
                            // SESSION_DEFAULT_CHECK_INTERVAL. A non-numeric one throws.
                            if (em.sessionCheckInterval <= 0) em.sessionCheckInterval = SESSION_DEFAULT_CHECK_INTERVAL;
                            // One entry may list several addresses separated by semicolons. "A;B"
                            // produces two monitors that are identical apart from IP, the second
                            // cloned from the first after its IP was cut to "A".
                            string[] ips = em.IP.Trim().Split(';');
                            em.IP = ips[0];
                            EMList.Add(em);
                            for (int i = 1; i < ips.Length; i++)
                            {
                                ExchangeMonitor nem = em.Clone() as ExchangeMonitor;
                                nem.IP = ips[i];
                                EMList.Add(nem);
                            }
                        }
                        else
                        {
                            // Any monitor whose type is not Exchange becomes an event log monitor,
                            // with the same semicolon expansion but no interval.
                            EventLogMonitor elm = new EventLogMonitor();
                            foreach (XmlNode childNode in childNodeList)
                            {
                                switch (childNode.Name)
                                {
                                    case "Domain":
                                        elm.domain = childNode.InnerText;
                                        break;
                                    case "IP":
                                        elm.IP = childNode.InnerText;
                                        break;
                                    case "Type":
                                        elm.Type = childNode.InnerText;
                                        break;

                                    default:
                                        break;
                                }
                            }

                            string[] ips = elm.IP.Trim().Split(';');

                            elm.IP = ips[0];
                            ELMList.Add(elm);
                            for (int i = 1; i < ips.Length; i++)
                            {
                                EventLogMonitor nelm = elm.Clone() as EventLogMonitor;
                                nelm.IP = ips[i];
                                ELMList.Add(nelm);
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                log("{0}Load Event Log Monitors configuration exception occurred, msg={1}", "[SSOAgent Initialize Or Uninitialize] ", e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ensures monitors for the machine's own domain sit at the head of ELMList and EMList,
        /// adding them when none were configured. It returns false if anything throws.
        /// </summary>
        private bool loadLocalMonitors()
        {
            bool bRet = false;

            try
            {
                // The machine's address is used only when exactly one local address is known.
                // Otherwise the local monitors point at loopback.
                string localIP = "127.0.0.1"; // default
                if (localIPs.Count == 1)
                    localIP = localIPs[0];

                // The candidate monitor provides the domain-match predicate and becomes the new
                // head entry when nothing matches.
                lock (ELMList)
                {
                    EventLogMonitor elm = new EventLogMonitor();
                    elm.isLocal = true;
                    elm.domain = thisComputersDomain_ADFormat;
                    elm.IP = localIP;

                    int index = 0;
                    bool bFound = false;
                    // FindIndex with a start index resumes the search after the previous hit, so
                    // every entry for the local domain is visited once.
                    index = ELMList.FindIndex(index, elm.findMatchByDomainName);
                    while (index >= 0)
                    {
                        bFound = true;
                        EventLogMonitor i_elm = ELMList[index];
                        i_elm.isLocal = true;
                        log("{0}Found local Event Log Monitor was registered. Detailed:{1}", "[SSOAgent Initialize Or Uninitialize] ", i_elm.ToString());
                        // Matching entries are moved to position 0, or to position 1 when the head
                        // is already local. Trace: for [X, L1, Y, L2], L1 moves to give [L1, X, Y,
                        // L2], then L2 moves to give [L1, L2, X, Y].
                        if (index != 0)
                        {
                            ELMList.RemoveAt(index);
                            if (!ELMList[0].isLocal)
                            {
                                ELMList.Insert(0, i_elm);
                            }
                            else
                            {
                                ELMList.Insert(1, i_elm);
                            }
                        }

                        // The search resumes just after the old position. The remove-then-insert
                        // keeps the count unchanged and shifts only earlier entries, so no
                        // unvisited match is skipped.
                        index++;
                        index = ELMList.FindIndex(index, elm.findMatchByDomainName);
                    }

                    // A local event log monitor is always inserted at the head when none was
                    // configured.
                    if (!bFound)
                    {
                        ELMList.Insert(0, elm);
                        log("{0}Registered local Event Log Monitor. Detailed:{1}", "[SSOAgent Initialize Or Uninitialize] ", elm.ToString());
                    }
                }

                // The Exchange list goes through the same promotion under its own lock. The
                // ELMList lock has already been released at this point.
                lock (EMList)
                {
                    ExchangeMonitor em = new ExchangeMonitor();
                    em.isLocal = true;
                    em.domain = thisComputersDomain_ADFormat;
                    em.IP = localIP;
                    em.sessionCheckInterval = SESSION_DEFAULT_CHECK_INTERVAL;

                    int index = 0;
                    bool bFound = false;
                    index = EMList.FindIndex(index, em.findMatchByDomainName);
                    while (index >= 0)
                    {
                        bFound = true;
                        ExchangeMonitor i_em = EMList[index];
                        i_em.isLocal = true;
                        log("{0}Found local Exchange Monitor was registered. Detailed:{1}", "[SSOAgent Initialize Or Uninitialize] ", i_em.ToString());
                        if (index != 0)
                        {
                            EMList.RemoveAt(index);
                            if (!EMList[0].isLocal)
                            {
                                EMList.Insert(0, i_em);
                            }
                            else
                            {
                                EMList.Insert(1, i_em);
                            }
                        }

                        index++;
                        index = EMList.FindIndex(index, em.findMatchByDomainName);
                    }

                    if (!bFound)
                    {
                        // An unconfigured local Exchange monitor is added only if its TCP port
                        // answers within the 1000 timeout passed to testTCPPortWithTimeout.
                        if (testTCPPortWithTimeout(em.IP, em.port, 1000))
                        {
                            EMList.Insert(0, em);
                            log("{0}Registered local Exchange Monitor. Detailed:{1}", "[SSOAgent Initialize Or Uninitialize] ", em.ToString());
                        }
                    }
                }

                bRet = true;

            }
            catch (Exception e)
            {
                // A failure here leaves any changes already made to ELMList in place and returns
                // false.
                log("{0}Exception occurred while detect local Exchange Monitor. Detailed:{1}", "[SSOAgent Initialize Or Uninitialize] ", e.Message);
                bRet = false;
            }
            
            return bRet;

        }
        /// <summary>
        /// Builds a probe holding only the username and returns whether any stored account
        /// satisfies its findMatchByUsername predicate.
        /// </summary>
        public bool FindUserInCredentials(string username)
        {
            UserCredsInfo uci = new UserCredsInfo();
            uci.username = username;
            int index = UserCredsList.FindIndex(uci.findMatchByUsername);
            return (index >= 0);
        }
        /// <summary>
        /// Same probe approach with both username and password, using the findMatchByCredentials
        /// predicate.
        /// </summary>
        public bool CheckUserCredentials(string username, string password)
        {
            UserCredsInfo uci = new UserCredsInfo();
            uci.username = username;
            uci.password = password;
            int index = UserCredsList.FindIndex(uci.findMatchByCredentials);
            return (index >= 0);
        }

        /// <summary>
        /// Marks the command as a user event and pushes the result for si to every running
        /// connection that is not a telnet connection. A ServerInfo built from just an IP and
        /// command is what the callers pass as a logoff event.
        /// </summary>
        private void generateEventMessage(ServerInfo si)
        {
			try {
                MyCommand c = si.myCommand;

                //create message for the user get async messages
                c.setEventType(MyCommand.EventTypes.eUser);
				// mctsList is locked so OnConnected cannot add a connection during delivery. An
				// exception from one connection ends delivery to the remaining ones for this call.
				lock (mctsList)
				{
                    for (int i = 0; i < mctsList.Count; i++)
                    {
                        if (mctsList[i].isRunning && !mctsList[i].isTelnetConnection)
                        {
                            mctsList[i].sendUserAnswer(c, si);
                        }
                    }
				}
			}
			catch(Exception e)
			{
				log("{0}Exception occurred in generateEventMessage, exp={1}", "[Connection Process] ", e.Message);
			}
        }


        /// <summary>
        /// Stores si as the cache entry for its IP and, when an earlier entry exists, compares the
        /// two user lists to decide which logon or logoff events to send. When isAuthRequest is
        /// true, logon events and the no-user logoff are suppressed.
        /// </summary>
        internal void AddOrReplaceServers(ServerInfo si, bool isAuthRequest)
        {
            try
            {
                // The elapsed time is recorded on the result before it is cached.
                si.requestDuration = si.myCommand.setElapsedTime();
                lock (servers)
                {
                    // The first result seen for an IP is simply stored and never generates an
                    // event.
                    if (servers.ContainsKey(si.IP))
                    {
                        // Get this ip's last logon info
                        ServerInfo lastSI = servers[si.IP];

                        // The new result takes its expiry from the cached entry via SetSameExpires
                        // before that entry is replaced.
                        si.SetSameExpires(lastSI);

                        // Event detection runs only when the new lookup has no error and the
                        // cached entry was not marked as having an SSO client available.
                        if (si.Error == null && !lastSI.isSSOClientAvailable)  // AD Refresh
                        {
                            bool bOnlyPartialMatchAtHeader = false;
                            bool bLastLogonUserStillFound = false;

                            // move old logon user to front
                            int firstNoMatchUserIndex = 0;
                            // These counters hold the number of new and previously seen users.
                            // Users absent from the last result are inserted at the running count
                            // of new users, so they keep their order and end up ahead of known
                            // users.
                            int firstMatchUserIndex = 0;
                            List<UserInfo> newUserList = new List<UserInfo>();
                            foreach (UserInfo respUser in si.users)
                            {
                                // We check whether this user in this response is one of new logon user
                                int index = lastSI.users.FindIndex(respUser.findMatch);
                                // Example: if the last result was [A] and the new one is [A, B],
                                // the reordered list is [B, A].
                                if (index == -1)
                                {
                                    // This user in this new response is one of new logon user
                                    newUserList.Insert(firstNoMatchUserIndex, respUser);
                                    firstNoMatchUserIndex++;
                                }
                                else
                                {
                                    // This user in this new response is not one of new logon user
                                    newUserList.Add(respUser);
                                    firstMatchUserIndex++;
                                }
                            }

                            // Maintain some users logon from last response
                            if (firstMatchUserIndex > 0 && firstNoMatchUserIndex > 0)
                            {
                                // The reordered list is adopted only when both new and previously
                                // seen users exist. If all users are new, or all are known, the
                                // original order stays.
                                si.users = newUserList;
                            }

                            // new user at list head
                            if (firstNoMatchUserIndex > 0)
                            {
                                bOnlyPartialMatchAtHeader = true;
                            }

                            // With no new users, the previous head is looked up in the new list.
                            // If it is still present it is moved to the head and no event is sent.
                            if (!bOnlyPartialMatchAtHeader)
                            {
                                // We could skip the following first-user matching check
                                if (lastSI.users.Count > 0)
                                {
                                    // First user in last response
                                    UserInfo lastLogonUser = lastSI.users[0];

                                    // We check whether this user appear in this new response
                                    // If we could find this user in this new response, e.g. The first user is still the first one, everything OK.
                                    // If not, we remove this user and move him to head of new response
                                    int index = si.users.FindIndex(lastLogonUser.findMatch);
                                    // The previous head being missing, or there being no previous
                                    // users, leaves the still-found flag false and falls through
                                    // to event generation.
                                    if (index == 0)
                                    {
                                        bLastLogonUserStillFound = true;
                                    }
                                    else if (index > 0)
                                    {
                                        UserInfo user = si.users[index];

                                        si.users.RemoveAt(index);

                                        si.users.Insert(0, user);

                                        bLastLogonUserStillFound = true;
                                    }
                                }
                            }

                            // Event decisions compare only the first users. For example, last [A,
                            // B] and new [B] gives a logoff followed by a logon for B. A new list
                            // with no users always yields a logoff event for non-auth requests,
                            // even if the last list was also empty.
                            if (!bLastLogonUserStillFound)
                            {
                                // Check whether a user logon or logoff
                                // Normal logon or Normal logoff
                                // Single logon or consecutive logon event
                                // We treat broken logon as logoff
                                if (si.users.Count > 0)
                                {
                                    // First user in this new response
                                    UserInfo currLogonUser = si.users[0];

                                    // Get first user in last response
                                    UserInfo lastLogonUser = null;
                                    if (lastSI.users.Count > 0)
                                    {
                                        lastLogonUser = lastSI.users[0];
                                    }

                                    // If the IP had no previous user, only a logon event is
                                    // possible, and it is skipped for auth requests.
                                    if (lastLogonUser == null)
                                    {
                                        // the ip has not logon before
                                        if (!isAuthRequest)
                                        {
                                            log("[AD Refresh] LOGON DETECTED! Send logon event. User {0}, domain {1}, IP {2}", currLogonUser.username, currLogonUser.logon_domain, si.IP);
                                            generateEventMessage(si);
                                        }
                                    }
                                    else if (!lastLogonUser.findMatch(currLogonUser))
                                    {
                                        // When the head user changed, the logoff event is sent
                                        // even for auth requests. Only the following logon event
                                        // depends on isAuthRequest.
                                        log("[AD] LOGOFF! Send logoff event first. AD detected logon user changed {0}->{1}, IP {2}", lastLogonUser.username, currLogonUser.username, si.IP);
                                        // A ServerInfo with the IP and command but no users
                                        // carries the logoff.
                                        ServerInfo offsi = new ServerInfo(si.IP, si.myCommand);
                                        generateEventMessage(offsi);

                                        if (!isAuthRequest)
                                        {
                                            log("[AD Refresh] LOGON DETECTED! Send logon event. User {0}, domain {1}, IP {2}", currLogonUser.username, currLogonUser.logon_domain, si.IP);
                                            generateEventMessage(si);
                                        }
                                    }
                                }
                                else
                                {
                                    // For an empty new result, the logoff is also skipped for auth
                                    // requests.
                                    if (!isAuthRequest)
                                    {
                                        log("[AD] LOGOFF! Send logoff event. AD detected no logon user. IP {0}", si.IP);
                                        ServerInfo offsi = new ServerInfo(si.IP, si.myCommand);
                                        generateEventMessage(offsi);
                                    }
                                }
                            }
                        }


                        // The old entry is removed so that the Add below does not throw on a
                        // duplicate key.
                        lock (servers)
                            servers.Remove(si.IP);

                    }

                    lock (servers)
                        servers.Add(si.IP, si);
                }
            }
            catch (Exception ex)
            {
                log("{0} [set user] AddOrReplaceServers Exception={1}", "[Received] ", getExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Input: Netbios domain name
        /// Output: Domain name(AD format)
        /// Query ADList, find matching record, acquire AD format domain name
        /// helper thread should insert this info when running
        /// </summary>
        /// <param name="NetbiosDomain"></param>
        /// <returns></returns>
        internal string getADDomainFromNetbiosDomain(string NetbiosDomain)
        {
            // Returns the AD-format domain name registered for the NetBIOS name. When no ADList
            // entry matches, it logs and returns the NetBIOS name itself.
            string adFormatDomainName = "";

            lock (ADList)
            {
                ADInfo adi = new ADInfo();
                adi.NetbiosDomain = NetbiosDomain;
                int index = ADList.FindIndex(adi.findMatchByNetbiosDomain);
                if (index >= 0)
                {
                    adi = ADList[index];
                    adFormatDomainName = adi.DomainName;
                }
                else
                {
                    log("{0}*NOT* found domain name from searching by Netbios domain. Netbios domain={1}. Solution:{2}. Action:{3}", "[Get User Command] ", NetbiosDomain, "Please register this domain on SSO GUI Tool domain settings", "Take NetBios domain as domain name");
                    // Falling back to the input means callers always get a usable name, although
                    // it may be in NetBIOS form.
                    adFormatDomainName = NetbiosDomain;
                }
            }

            return adFormatDomainName;
        }
        /// <summary>
        /// Produces one text line per cached user, numbered from 1. Each line reads N, IP, quoted
        /// user, domain, server, then an optional quoted device and one quoted group token per
        /// group.
        /// </summary>
        internal string[] formatUsersAndGroups(ServerInfo si)
        {
            int count = si.users.Count;
            // The array is sized from the current count, so an empty user list yields an empty
            // array.
            string[] lines = new string[count];

            int i = 0;                       
            System.Text.StringBuilder line = new System.Text.StringBuilder();
            foreach (UserInfo ui in si.users)
            {                        
                // One StringBuilder is reused across users and emptied at the start of each line.
                line.Remove(0, line.Length);
                // The domain is translated through ADList on every line, so an unregistered
                // NetBIOS domain is logged once per user and printed unchanged.
                line.AppendFormat("N={0} IP={1} user=\"{2}\" domain={3} server={4}", i + 1, si.IP, ui.username, getADDomainFromNetbiosDomain(ui.logon_domain), ui.logon_server);
                
                if (!string.IsNullOrEmpty(ui.device))
                    line.AppendFormat(" device=\"{0}\"", ui.device);

                if (ui.groups != null && ui.groups.Count > 0)
                {
                    foreach (String g in ui.groups)
                        line.AppendFormat(" group=\"{0}\"", g);
                }

                lines[i] = line.ToString();			

                i++;
            }
            return lines;
        }

        /// <summary>
        /// Parses key=value tokens into a single-user cache entry and stores it through
        /// AddOrReplaceServers. It returns "OK" when the entry is stored and "ERROR" when a
        /// required field is missing.
        /// </summary>
        internal string parseSetUserCommand(MyCommand cmd)
        {
            // The first two tokens are skipped, and parsing starts at the third.
            const int FIELD_ET_START = 2;
            string retStatus = "ERROR";

            // default
            string IP = "";
            string user = "";
            string domain = "";
            string server = "";
            string device = null;
            List<String> groups = new List<String>();

            for (int i = FIELD_ET_START; i < cmd.cmdArray.Length; i++)
            {
                string element = cmd.cmdArray[i];
                log("[set user] Found token {0}={1}", i, element);
                // Each token is split at its first '='. A token whose '=' is the first or last
                // character, meaning an empty key or empty value, is ignored.
                int index = element.IndexOf('=');
                // Repeated keys overwrite earlier ones, except group, which accumulates. For
                // example, group=G1 group=G2 yields two groups.
                if (index > 0 && index < element.Length - 1)
                {
                    string[] pair = { element.Substring(0, index), element.Substring(index + 1) };
                    // Every double quote is removed from the value, not just the surrounding ones.
                    // Keys are compared case-sensitively.
                    pair[1] = pair[1].Replace("\"", "");
                    if (pair[0].Equals("IP")) IP = pair[1];
                    if (pair[0].Equals("user")) user = pair[1];
                    if (pair[0].Equals("domain")) domain = pair[1];
                    if (pair[0].Equals("server")) server = pair[1];
                    if (pair[0].Equals("device")) device = pair[1];
                    if (pair[0].Equals("group")) groups.Add(pair[1]);
                }
            }

            // IP, user, domain, server and at least one group are all required; device is
            // optional.
            if (IP.Length > 0 && user.Length > 0 && domain.Length > 0 && server.Length > 0 && groups.Count > 0)
            {
                ServerInfo si = new ServerInfo(IP, cmd);
                UserInfo ui = new UserInfo();
                ui.logon_domain = domain;
                ui.logon_server = server;
                ui.oth_domains = "";
                ui.servername = server;
                ui.username = user;
                ui.groups = groups;
                if (!string.IsNullOrEmpty(device))
                    ui.device = device;

                si.users.Add(ui);
                // 3600 * 24 * 365 = 31,536,000, which is 365 days when counted in seconds.
                si.extendTimeout(3600 * 24 * 365); // will be expiring I think never after 365 days
                si.fromSetUser = true;
                // The stored command is replaced by a "get user" command for the same IP.
                // AddOrReplaceServers then times this new command.
                si.myCommand = new MyCommand("get user " + IP);
                // Passing false as isAuthRequest lets a change of user through this command
                // produce both logoff and logon events.
                AddOrReplaceServers(si, false);
                retStatus = "OK";
            }
            return retStatus;
        }

        /// <summary>
        /// Empties the whole result cache, so the next result for each IP is stored without events.
        /// </summary>
        internal void FlushServers()
        {
            lock (servers)
            {
                servers.Clear();
            }
        }
        /// <summary>
        /// Removes one IP's cached result and returns whether an entry existed.
        /// </summary>
        internal bool FlushServer(string ipAddress)
        {
            bool bRet = false;
            lock (servers)
            {
                if (servers.ContainsKey(ipAddress))
                {
                    lock (servers)
                        servers.Remove(ipAddress);
                    bRet = true;
                }
            }
            return bRet;
        }

        //this function should find an entry in our repository
        internal ServerInfo FindServer(ServerInfo siToFind)
        {
            // The lookup uses only siToFind.IP. It returns the cached object itself, or null when
            // nothing is cached.
            ServerInfo si = null;

            lock (servers)
            {
                if (servers.ContainsKey(siToFind.IP))
                {
                    si = servers[siToFind.IP];
                }
            }
            return si;
        }
        /// <summary>
        /// Removes every cached entry whose isExpired reports true.
        /// </summary>
        internal void dont_use_ClearExpiredServers()
        {
            List<string> expiredServers;
            lock (servers)
            {
                expiredServers = new List<string>();
                // Keys are collected first and removed afterwards, because removing from a
                // Dictionary while enumerating its Keys throws InvalidOperationException.
                foreach (string key in servers.Keys)
                {
                    if (servers[key].isExpired())
                    {
                        expiredServers.Add(key);
                    }
                }
                foreach (string expiredServer in expiredServers)
                {
                    servers.Remove(expiredServer);
                }
            }
        }
        /// <summary>
        /// Handles a new TCP connection. It sets up a handler, applies blocking mode and keep-alive
        /// settings, registers the handler in mctsList, and starts its worker thread.
        /// </summary>
        private void OnConnected(Object sender, TcpServerEventArgs e)
        {
            log(e.ConnectionState.Connection.RemoteEndPoint.ToString() + ": Connected");

            MyConnectionThread connThread = new MyConnectionThread(e, this);
            // The socket is switched to blocking mode before the worker starts using it.
            e.ConnectionState.Connection.Blocking = true;
            try
            {
                // A failure to apply the keep-alive values is only logged. The connection still
                // proceeds.
                e.ConnectionState.Connection.IOControl(IOControlCode.KeepAliveValues, Constant.KEEPALIVE_VALUES_FB, null);
            }
            catch (Exception ex)
            {
                log("Exception occurred in setting Firebox TCP KeepAlive exp={0}",ex.Message);
            }

            // The thread is stored on the handler before it starts.
            Thread workerThread = new Thread(new ThreadStart(connThread.WorkerThread));
            connThread.thread = workerThread;

            // Registering the handler before the thread starts lets generateEventMessage reach it
            // once its isRunning flag is set.
            lock (mctsList)
                mctsList.Add(connThread);

            workerThread.Start();
        
        }

    }
}
