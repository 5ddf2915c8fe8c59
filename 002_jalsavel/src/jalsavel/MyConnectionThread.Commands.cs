/*
 * Parses and runs one text command received on a client connection of the agent service, writes
 * the replies through NsWriteLine, and returns whether the connection should stay open. The
 * command arrives already split into cmdArray, and its first token picks a branch. Telnet
 * connections must log in before most branches run, while load commands and commands from
 * non-telnet peers skip that check. Many branches change settings held on the shared parent
 * service object, usually under a lock on the collection being read. They then forward the change
 * to every connected client in scctDict, ELMDict and EMDict, pruning the entries whose sockets
 * have dropped. Some branches call runCommand again with a built 'set domain' command so they can
 * reuse the domain broadcast.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Net.Sockets;
using System.Text;
using System.Xml.Serialization;
using System.Security.Permissions;
using System.Timers;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Management;
using System.DirectoryServices;
using System.ServiceProcess;
using System.Configuration.Install;
using types_namespace;
using structs_namespace;
using Microsoft.Win32;
using registry_ops_namespace;

namespace jalsavel
{
    public partial class JALSAVEL : System.ServiceProcess.ServiceBase
    {
        public partial class MyConnectionThread
        {
            /// <summary>
            /// Returns true to keep the connection open and false to end it. False comes only from
            /// quit and from the load config, load user, load agentinfo and load eventlogmonitors
            /// branches. Every early return gives true. cmd.cmdArray[0] is read without a length
            /// check, so callers must pass a command with at least one token. Several branches call
            /// this method again with a built command, so any change made here also affects those
            /// nested calls.
            /// </summary>
            private bool runCommand(MyCommand cmd)
            {

                bool keepConnection = true;
                // Default reply for forms that are not recognized. The list branch and the list
                // info/UI check write it unchanged. The flush, add, set keep-alive, set clear
                // cache and set timeout branches replace it with ERROR before doing their own
                // work.
                string reply = "Invalid command";
                // Help is answered before the login gate, so an anonymous telnet user can still
                // see the login command. The longer command list is printed only once isLoggedIn
                // is true.
                if (cmd.cmdArray[0].Equals("help") || cmd.cmdArray[0].Equals("?"))
                {
                    NsWriteLine(cmd, "?                        Show help");
                    NsWriteLine(cmd, "help                     Show help");
                    NsWriteLine(cmd, "login <user> <password>  Log in user. Use quotes if there are spaces in the credentials.");
                    if (isLoggedIn) {
                        NsWriteLine(cmd, "logout                   Log out.");
                        // The example shows the single-address form handled by the get user
                        // branch; add users is the form that takes several addresses at once.
                        NsWriteLine(cmd, "get user <ip>            Show all users logged in to <ip>.");
                        NsWriteLine(cmd, "                           Ex:get user 192.168.203.107");
                        NsWriteLine(cmd, "get timeout              Show the current timeout value.");
                        NsWriteLine(cmd, "get status               Show the status for connections.");
                        NsWriteLine(cmd, "get status detail        Show connected SSO clients, pending, and processing IP addresses.");
                        NsWriteLine(cmd, "get clear cache status   Show SSO Agent and ELM clear cache status.");
                        NsWriteLine(cmd, "get domain               Show the current domain filter.");
                        NsWriteLine(cmd, "get version <ip>         Show the SSO component name, version, and build information for the IP address.");
                        NsWriteLine(cmd, "get version all          Show the SSO component name, version, and build information for all the monitored IP addresses.");
                        NsWriteLine(cmd, "log off <ip>             Remove the IP session on FireBox and reset SSO Exchange Monitor Session Check Internal.");
                        NsWriteLine(cmd, "set domainfilter on      Enable domain filter.");
                        NsWriteLine(cmd, "set domainfilter off     Disable domain filter.");
                        NsWriteLine(cmd, "set user                 Set artificial user information (for debugging)");
                        NsWriteLine(cmd, "set debug on             Save debug messages to a file in the same location as the .exe.");
                        NsWriteLine(cmd, "set debug verbose        Enable additional log messages.");
                        NsWriteLine(cmd, "flush <ip>               Clear cache of <ip> address.");
                        NsWriteLine(cmd, "flush all                Clear the cache of all IP addresses.");
                        NsWriteLine(cmd, "list                     Return a list of all the IP addresses in the cache with expiration dates.");
                        NsWriteLine(cmd, "list config              Return a list of all the monitored domain configurations.");
                        NsWriteLine(cmd, "list user                Return a list of all registered users.");
                        NsWriteLine(cmd, "list eventlogmonitors    Return a list of all Event Log Monitors.");
                        NsWriteLine(cmd, "list exchangemonitors    Return a list of all Exchange Monitors.");
                    }
                    // quit is listed for logged-in and anonymous users alike, because the login
                    // gate below lets quit through in every case.
                    NsWriteLine(cmd, "quit                     Terminate the connection.");
                } else {
                    // Set when the command is one of the four load commands. These reload files
                    // and must pass the login gate even on a connection that has not logged in.
                    bool isLoadConfigCmd = false;
                    // Only exactly two tokens qualify, such as 'load config'. 'load config extra'
                    // is not marked here and goes through the normal login gate.
                    if ((cmd.cmdArray.Length== 2) && (cmd.cmdArray[0].Equals("load"))) {
                        if (cmd.cmdArray[1].Equals("config") || cmd.cmdArray[1].Equals("user") || cmd.cmdArray[1].Equals("eventlogmonitors") || cmd.cmdArray[1].Equals("agentinfo")) {
                            isLoadConfigCmd = true;
                            // A load command marks the whole connection as non-telnet. From here
                            // on, this connection skips the login requirement and can be taken as
                            // the ADMD connection by the check below.
                            isTelnetConnection_ = false;
                            // The connection's telnet status, as reported by isTelnetConnection,
                            // is also stored on the command itself, so code that later handles
                            // this command can read it.
                            cmd.isFromTelnetConnection = isTelnetConnection;
                        } 
                    }
                    // && binds tighter than ||, so this matches either a four-token 'set clear
                    // cache X' or a two-token 'get alive'. Either one, received on a non-telnet
                    // connection, makes this connection the ADMD connection.
                    if ((cmd.cmdArray.Length == 4) && (cmd.cmdArray[0].Equals("set") && cmd.cmdArray[1].Equals("clear") && cmd.cmdArray[2].Equals("cache")) || 
                        (cmd.cmdArray.Length == 2) && (cmd.cmdArray[0].Equals("get") && cmd.cmdArray[1].Equals("alive"))) {
                        if (!isTelnetConnection_) {
                            // The lock keeps mctsList from changing while every connection's flag
                            // is rewritten.
                            lock (parent.mctsList)
                            {
                                foreach (JALSAVEL.MyConnectionThread mcts in parent.mctsList)
                                {
                                    // Every other connection loses the flag and this one gains it,
                                    // so after the loop at most one entry in mctsList is the ADMD
                                    // connection.
                                    mcts.isADMDConnection_ = mcts == this;
                                }
                            }
                            // Stored on the shared parent as the enum's integer value; get clear
                            // cache status prints it as that number.
                            parent.admdConnectionStatus = (int)AdmdConnectionStatus.Connected;

                        }
                    }
                    // 'list info <token>' or 'list UI <token>' sent with an async prefix is a
                    // handshake. It is answered here, before the login gate, and the method
                    // returns true at once.
                    if (cmd.cmdArray.Length == 3 && !string.IsNullOrEmpty(cmd.asyncPrefix) && cmd.cmdArray[0].Equals("list")) {
                        if (cmd.cmdArray[1].Equals("info") || cmd.cmdArray[1].Equals("UI")) {
                            // A token of 50 characters or more is not treated as a handshake and
                            // goes on to the ordinary handling below.
                            if (cmd.cmdArray[2].Length < 50) {
                                StringBuilder sbRequest = new StringBuilder(cmd.cmdArray[2]);
                                // Round-tripping connectInfo through ASCII turns any non-ASCII
                                // character into '?', so the comparison below works on a seven-bit
                                // copy.
                                byte[] infoBytes = Encoding.ASCII.GetBytes(connectInfo);
                                string infoString = Encoding.ASCII.GetString(infoBytes);
                                StringBuilder sbInfo = new StringBuilder(infoString);
                                // A zero result from checkListInfo counts as a match. 'info' then
                                // marks the connection non-telnet, so it skips the login gate from
                                // now on; 'UI' marks it logged in instead.
                                if (checkListInfo(sbInfo, sbRequest) == 0) {
                                    if (cmd.cmdArray[1].Equals("info")) {
                                        isTelnetConnection_ = false;
                                    } else {
                                        isLoggedIn = true;
                                    }
                                    NsWriteLine(cmd, "OK");
                                    return true;
                                }
                                // A mismatch gets the default 'Invalid command' reply, but the
                                // connection is still kept open.
                                NsWriteLine(cmd, reply);
                                return true;
                            }
                        }
                    }
                    // Any command on the ADMD connection, including the one that just marked it,
                    // refreshes the activity time on parent. The stored value is getDateTime()
                    // cast to uint.
                    if (isADMDConnection_) {
                        parent.lastAdmdActiveTime = (uint)getDateTime();
                    }
                    // Login gate: only telnet connections are checked. On them, every command
                    // except login, quit and the two-token load commands is refused until login
                    // succeeds. For example, an anonymous telnet 'get status' gets 'Please login
                    // first.', while the same text on a non-telnet connection runs.
                    if (!isLoggedIn && !cmd.cmdArray[0].Equals("login") && !cmd.cmdArray[0].Equals("quit") && !isLoadConfigCmd && isTelnetConnection_)
                    {
                        NsWriteLine(cmd, "Please login first.");
                    } else {
                        if (cmd.cmdArray[0].Equals("login")) {
                            if (isLoggedIn){
                                // A second login on the same connection is refused instead of
                                // switching user, so a different user must log out first.
                                NsWriteLine(cmd, "User logged in already");
                            } else if (cmd.cmdArray.Length != 3) {
                                // login needs exactly three tokens: the keyword, the user and the
                                // password.
                                NsWriteLine(cmd, "ERROR. Please see login command format");
                            } else {
                                string givenUser = cmd.cmdArray[1];
                                string givenPassword = cmd.cmdArray[2];
                                // The name is looked up before the password is checked, so an
                                // unknown name and a wrong password produce different error
                                // replies.
                                if (!parent.FindUserInCredentials(givenUser)) {
                                    NsWriteLine(cmd, "ERROR. No thus user");
                                } else {
                                    if (parent.CheckUserCredentials(givenUser, givenPassword)) {
                                        // On success the name and password are kept on the
                                        // connection; user is later echoed in the logout and quit
                                        // messages.
                                        isLoggedIn = true;
                                        user = givenUser;
                                        password = givenPassword;
                                        // The confirmation echoes the accepted user name; the
                                        // stored password is never written back to the client.
                                        NsWriteLine(cmd, String.Format("User {0} logged in", user));
                                    } else {
                                        NsWriteLine(cmd, "ERROR. Password incorrect");
                                    }
                                }
                            }
                        } else if (cmd.cmdArray[0].Equals("logout")) {
                            // logout() is called even when nobody is logged in. An anonymous
                            // 'logout' therefore writes nothing but still resets the session.
                            if (isLoggedIn)
                            {
                                NsWriteLine(cmd, String.Format("User {0} logged out", user));
                            }
                            logout();
                        } else if (cmd.cmdArray[0].Equals("list")) { //list
                            // A bare 'list' prints every cached server through ListAllServers.
                            // Two-token forms pick one of the configuration lists below. Three or
                            // more tokens get the default 'Invalid command' reply.
                            if (cmd.cmdArray.Length == 1 ) {
                                ListAllServers(cmd);
                            } else if (cmd.cmdArray.Length == 2) {
                                if (cmd.cmdArray[1].Equals("config")) {
                                    // Each list is printed while holding its own lock, so no entry
                                    // is added or removed mid-print. Each entry's ToString()
                                    // decides the line format.
                                    lock (parent.ADList) {
                                        foreach (ADInfo a in parent.ADList) {
                                            NsWriteLine(cmd, a.ToString());
                                        }
                                    }
                                } else if (cmd.cmdArray[1].Equals("user")) {
                                    lock (parent.UserCredsList) {
                                        foreach (UserCredsInfo u in parent.UserCredsList) {
                                            NsWriteLine(cmd, u.ToString());
                                        }
                                    }
                                } else if (cmd.cmdArray[1].Equals("eventlogmonitors")) {
                                    // The priority order is printed as one multi-line string with
                                    // each entry on its own tab-indented line. For example, two
                                    // entries A and B give 'Priority:\r\n\tA\r\n\tB\r\n\t'.
                                    string elmStr = "Priority:\r\n\t";
                                    foreach (SSOAgentContactsPriority p in parent.priorityArray) {
                                        elmStr += p.ToString() + "\r\n\t";
                                    }
                                    NsWriteLine(cmd, elmStr);
                                    // An empty line separates the priority block from the monitor
                                    // list that follows.
                                    NsWriteLine(cmd, "");

                                    NsWriteLine(cmd, "event log monitors list");
                                    lock (parent.ELMList) {
                                        foreach (EventLogMonitor e in parent.ELMList) {
                                            NsWriteLine(cmd, e.ToString());
                                        }
                                    }
                                } else if (cmd.cmdArray[1].Equals("exchangemonitors")) {
                                    // Same priority block as for eventlogmonitors, followed by the
                                    // exchange monitor list printed under EMList's lock.
                                    string emStr = "Priority:\r\n\t";
                                    foreach (SSOAgentContactsPriority p in parent.priorityArray) {
                                        emStr += p.ToString() + "\r\n\t";
                                    }
                                    NsWriteLine(cmd, emStr);
                                    NsWriteLine(cmd, "");

                                    NsWriteLine(cmd, "exchange monitors list");
                                    lock (parent.EMList) {
                                        foreach (ExchangeMonitor e in parent.EMList) {
                                            NsWriteLine(cmd, e.ToString());
                                        }
                                    }
                                } else {
                                    // command not recognized
                                    NsWriteLine(cmd, reply);
                                }
                            }else {
                                // command not recognized
                                NsWriteLine(cmd, reply);
                            }
                        } else if (cmd.cmdArray[0].Equals("quit")) { // quit
                            // quit runs the same logout() as the logout command, then clears
                            // keepConnection so the caller ends the connection after this reply.
                            if (isLoggedIn) {
                                NsWriteLine(cmd, String.Format("{0} logged out", user));
                            }
                            logout();
                            keepConnection = false;
                        } else if (cmd.cmdArray[0].Equals("flush")) { // flush
                            // flush starts from ERROR and reports OK only when something was
                            // flushed. A bare 'flush' and 'flush all' report OK in every case.
                            reply = "ERROR";
                            // Any second token other than 'all' is taken as one server address. A
                            // false result from FlushServer leaves the reply at ERROR.
                            if (cmd.cmdArray.Length > 1 && !cmd.cmdArray[1].Equals("all")) {
                                if (parent.FlushServer(cmd.cmdArray[1])) {
                                    reply = "OK";
                                }
                            } else if (cmd.cmdArray.Length == 1 || cmd.cmdArray[1].Equals("all")) {
                                reply = "OK";
                                parent.FlushServers();
                                lock (parent.cmdAuthSuccessDict) {
                                    parent.cmdAuthSuccessDict.Clear();
                                }
                                lock (parent.cmdAuthFailedDict) {
                                    parent.cmdAuthFailedDict.Clear();
                                }
                                lock (parent.cmdAuthOtherDict) {
                                    parent.cmdAuthOtherDict.Clear();
                                }
                            }
                            
                            // Every flush form ends with exactly one reply line.
                            NsWriteLine(cmd, reply);

                        } else if (cmd.cmdArray[0].Equals("add") && cmd.cmdArray.Length > 1) { // add
                            reply = "ERROR";
                            // 'add users <list>' takes a comma-separated list of addresses as one
                            // token; any other add form replies ERROR.
                            if (cmd.cmdArray[1].Equals("users") && cmd.cmdArray.Length == 3) {
                                reply = "OK";
                                // OK is written before the addresses are checked. It only confirms
                                // that the command was accepted, not that any address was valid or
                                // queued.
                                NsWriteLine(cmd, reply);

                                // Each valid address becomes its own queued get user request, the
                                // same kind the get user branch creates. Invalid entries are
                                // skipped without any reply.
                                string[] ipArray = cmd.cmdArray[2].Split(',');
                                int i = 0;
                                foreach (string ip in ipArray) {
                                    if(isValidIPstring(ip))
                                    {
                                        // i counts only valid addresses. For 'x,<ip1>,<ip2>' with
                                        // x invalid, the requests are numbered async-u1 and
                                        // async-u2.
                                        i++;
                                        // A new GUID identifies each request. The target is the
                                        // address itself on SSO_CLIENT_PORT. The request keeps
                                        // references to parent and to this connection, so the code
                                        // that processes it can reach both.
                                        GetUserCommandParams gucp = new GetUserCommandParams(Guid.NewGuid().ToString());
                                        gucp.server = ip;
                                        gucp.port = SSO_CLIENT_PORT;
                                        gucp.dest_server = gucp.server;
                                        gucp.dest_port = gucp.port;
                                        gucp.parent = this.parent;
                                        gucp.conThread = this;
                                        // The request's command text is built in the 'get user
                                        // <ip>' form with an 'async-u<n>' prefix and a trailing
                                        // newline.
                                        gucp.cmd = new MyCommand("async-u" + i + " get user " + ip + "\n");
                                        // Duplicate check: findMatchWithIP looks for a pending
                                        // request that already matches this one, and -1 means
                                        // there is none.
                                        int pendingIndex = -1;
                                        try
                                        {
                                            lock (parent.pendingList)
                                            {
                                                pendingIndex = parent.pendingList.FindIndex(gucp.findMatchWithIP);
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            // If the lookup throws, the index is set to 0, so the
                                            // request is treated as a duplicate and dropped
                                            // instead of queued.
                                            pendingIndex = 0;
                                        }

                                        // Only a request with no match is added; the lookup and
                                        // the add each take the pendingList lock separately.
                                        if (pendingIndex == -1)
                                        {
                                            lock (parent.pendingList) {
                                                parent.pendingList.Add(gucp);
                                            }
                                            log("Add new user {0} to pending list", ip);
                                        }
                                        else {
                                            log("{0} {1} the same command already exists in the pending list, discard: '{2}'", "[Received] ", "[Get User Command] ", gucp.cmd.originalCommand);
                                        }

                                    }
                                }
                                // The estimate is the count of valid addresses plus 60; for
                                // example, three valid addresses set addUsersTime to 63. The log
                                // shows that value divided by CHECK_LOGFILE_SIZE_INTERVAL_SECONDS.
                                if (i > 0) {
                                    parent.addUsersTime = i + 60;
                                    log("The estimated adding users time is {0} seconds", parent.addUsersTime / CHECK_LOGFILE_SIZE_INTERVAL_SECONDS);
                                }                                
                            } else {
                                NsWriteLine(cmd, reply);
                            }
                        } else if (cmd.cmdArray[0].Equals("set") && cmd.cmdArray.Length > 1) { // set
                            // parseSetUserCommand on parent reads the rest of the tokens and
                            // returns the reply text. The command's event type is cleared before
                            // that reply is written.
                            if (cmd.cmdArray[1].Equals("user")) {
                                string setUserRetVal = parent.parseSetUserCommand(cmd);
                                cmd.clearEventType();
                                NsWriteLine(cmd, setUserRetVal);

                            } else if (cmd.cmdArray[1].Equals("keep-alive")) {
                                // keep-alive needs exactly 'set keep-alive <interval> <timeout>'.
                                // A wrong token count, or a value Int32.Parse rejects, leaves the
                                // reply at ERROR; the parse error only goes to the log.
                                reply = "ERROR";
                                if (cmd.cmdArray.Length == 4) {
                                    try {
                                        parent.keepAliveInterval = Int32.Parse(cmd.cmdArray[2]);
                                        parent.keepAliveTimeout = Int32.Parse(cmd.cmdArray[3]);
                                        // The log records the tokens as received, together with
                                        // the connection number and the remote host.
                                        log("[{0}]:[{1}]:Set keep alive {2} {3}", connection_no, remoteHost, cmd.cmdArray[2], cmd.cmdArray[3]);
                                        reply = "OK";
                                    }
                                    catch (Exception e) {
                                        log("{0}[set keep alive] failed with {1}", "[Received] ", getExceptionMessage(e));
                                    }
                                }
                                NsWriteLine(cmd, reply);
                                // send set keep-alive to all the event log monitor connections
                                lock (parent.ELMDict)
                                {
                                    // The forwarded command is rebuilt from parent's current
                                    // values. It is sent even when the reply above was ERROR, so
                                    // clients always receive whatever values parent holds now.
                                    string keepAliveCommand = string.Format("set keep-alive {0} {1}\n", parent.keepAliveInterval, parent.keepAliveTimeout);
                                    foreach (KeyValuePair<string, EventLogMonitorConnection> pair in parent.ELMDict)
                                    {
                                        // Only connected event log monitor connections receive it.
                                        // Disconnected ones are skipped and stay in ELMDict,
                                        // unlike in the set debug and set domain broadcasts, which
                                        // remove them.
                                        if (pair.Value.tcpSSOClient.Connected)
                                        {
                                            // runCommand on the connection returns a
                                            // MyCommandResponse code. Anything other than
                                            // MyCommandOk is only logged and does not change the
                                            // reply already sent.
                                            int ret = pair.Value.runCommand(new MyCommand(keepAliveCommand), connection_no);
                                            if (ret != (int)MyCommandResponse.MyCommandOk)
                                            {
                                                log("Failed to execute command '{0}' to SSO Client {1}", keepAliveCommand, pair.Value.IP);
                                            }
                                        }
                                    }
                                }
                            } else if (cmd.cmdArray.Length > 3 && cmd.cmdArray[1].Equals("clear") && cmd.cmdArray[2].Equals("cache")) {
                                reply = "ERROR";
                                // Both the ordinary and the critical log record each outcome. Any
                                // fourth token other than on or off leaves clearCache unchanged
                                // and replies ERROR.
                                if (cmd.cmdArray[3].Equals("on")) {
                                    parent.clearCache = (int)ClearCache.On;
                                    log("[{0}]:[{1}]:Set clear cache on", connection_no, remoteHost);
                                    critical_log("[{0}]:[{1}]:Set clear cache on", connection_no, remoteHost);
                                    reply = "OK";
                                } else if (cmd.cmdArray[3].Equals("off")) {
                                    parent.clearCache = (int)ClearCache.Off;
                                    log("[{0}]:[{1}]:Set clear cache off", connection_no, remoteHost);
                                    critical_log("[{0}]:[{1}]:Set clear cache off", connection_no, remoteHost);
                                    reply = "OK";
                                } else {
                                    log("[{0}]:[{1}]:Set clear cache command failed", connection_no, remoteHost);
                                    critical_log("[{0}]:[{1}]:Set clear cache command failed", connection_no, remoteHost);
                                }
                                NsWriteLine(cmd, reply);
                                // send set clear cache on/off to all the event log monitor connections
                                lock (parent.ELMDict)
                                {
                                    string command;
                                    // The forwarded text follows parent.clearCache after the
                                    // update. Off and Unset both send 'set clear cache off', and a
                                    // rejected token still re-sends the current state.
                                    if (parent.clearCache == (int)ClearCache.On)
                                    {
                                        command = "set clear cache on\n";
                                    }
                                    else
                                    {
                                        command = "set clear cache off\n";
                                    }
                                    foreach (KeyValuePair<string, EventLogMonitorConnection> pair in parent.ELMDict)
                                    {
                                        if (pair.Value.tcpSSOClient.Connected)
                                        {
                                            int ret = pair.Value.runCommand(new MyCommand(command), connection_no);
                                            if (ret != (int)MyCommandResponse.MyCommandOk)
                                            {
                                                log("Failed to execute command '{0}' to SSO Client {1}", command, pair.Value.IP);
                                            }
                                        }
                                    }
                                }
                            } else if (cmd.cmdArray[1].Equals("timeout")) {
                                log("trying to set timeout");
                                reply = "ERROR";
                                try {
                                    // A set timeout from the ADMD connection while clearCache is
                                    // still Unset settles clearCache to Off, and the logs record
                                    // that the ADMD peer is an older kind. get alive applies the
                                    // same rule.
                                    if (isADMDConnection_ && parent.clearCache == (int)ClearCache.Unset) {
                                        parent.clearCache = (int)ClearCache.Off;
                                        log("[{0}]:[{1}]:ADMD is old version before 12.2", connection_no, remoteHost);
                                        critical_log("[{0}]:[{1}]:ADMD is old version before 12.2", connection_no, remoteHost);
                                    }
                                    // A bare 'set timeout' restores the default
                                    // EXPIRATION_IN_SECONDS. The value is then saved to
                                    // SSOConfig.xml so it survives a restart.
                                    if (cmd.cmdArray.Length == 2) {
                                        reply = "OK";
                                        ServerInfo.cacheTimeout = ServerInfo.EXPIRATION_IN_SECONDS;
                                        parent.saveAgentConfiguration("SSOConfig.xml");
                                    } else {
                                        // Int32.Parse throws on text that is not a number, and the
                                        // catch below turns that into an ERROR reply.
                                        Int32 newTimeout = Int32.Parse(cmd.cmdArray[2]);
                                        // The accepted range is EXPIRATION_MINIMUM_SECONDS up to
                                        // 9999 inclusive. For example, 10000 is rejected and
                                        // logged, and the current timeout stays as it was.
                                        if (newTimeout >= ServerInfo.EXPIRATION_MINIMUM_SECONDS && newTimeout < 10000) {
                                            reply = "OK";
                                            ServerInfo.cacheTimeout = newTimeout;
                                            parent.checkTimeout(); // check for any expired servers after new timeout is applied
                                            // The configuration is saved only for accepted values,
                                            // and only after checkTimeout has run with the new
                                            // value in place.
                                            parent.saveAgentConfiguration("SSOConfig.xml");
                                        } else {
                                            log("{0}[set timeout]:new timeout={1} is out of range.", "[Received] ", newTimeout);
                                        }
                                    }
                                }
                                catch (Exception e) {
                                    // A parse error leaves the reply at ERROR. An exception thrown
                                    // after reply was set to OK, for example while saving, is
                                    // logged, but the reply stays OK.
                                    log("{0}[set timeout] failed with {1}", "[Received] ", getExceptionMessage(e));
                                }

                                NsWriteLine(cmd, reply);
                            } else if (cmd.cmdArray[1].Equals("debug")) { // set debug

                                // The reply always starts with 'OK - ', because no form of set
                                // debug is rejected.
                                StringBuilder sbuffOut = new StringBuilder("OK - ");
                                // 'set debug' alone turns both verbose and file logging off; it is
                                // the only form that can turn verbose off.
                                if (cmd.cmdArray.Length == 2) {
                                    verbose = logToFile = false;
                                    sbuffOut.Append("(verbose = FALSE, logToFile=FALSE)");
                                } else {
                                    // 'verbose' sets only verbose to true and leaves logToFile
                                    // alone. 'on' sets logToFile to true. Any other word, such as
                                    // 'off', sets logToFile to false and leaves verbose unchanged.
                                    bool newLogToFile = cmd.cmdArray[2].Equals("on");
                                    bool newVerbose = cmd.cmdArray[2].Equals("verbose");
                                    if (newVerbose) {
                                        verbose = newVerbose;
                                    } else {
                                        logToFile = newLogToFile;
                                    }
                                    sbuffOut.AppendFormat("(verbose = {0}, logToFile={1}, logPath=\"{2}\")", 
                                        verbose, logToFile, logPath + "\\jalsavel.log");
                                }

                                // The reply is sent before the registry write and the broadcast,
                                // so the client sees OK even if saving the setting fails.
                                NsWriteLine(cmd, sbuffOut.ToString());

                                // Only logToFile is stored, as a DWORD of 1 or 0 named LogEnabled
                                // under the agent's key in HKEY_CURRENT_USER; verbose is not
                                // stored.
                                int debugValueForRegistry = logToFile ? 1 : 0;
                                Registry_Ops reg_Ops = new Registry_Ops();
                                string errMsg = "";
                                bool regRet = reg_Ops.SetValue(
                                                        "HKEY_CURRENT_USER\\Software\\SyriRio\\SSOAgent",
                                                        "LogEnabled",
                                                        debugValueForRegistry,
                                                        RegistryValueKind.DWord,
                                                        ref errMsg);

                                // A registry failure is reported to the client as an extra line
                                // and logged, but the in-memory setting changed above stays in
                                // effect.
                                if (!regRet)
                                {
                                   string failedMsg = string.Format("Failed to save log enabled option to registry, error={0}", errMsg);
                                   NsWriteLine(cmd, failedMsg);
                                   log(failedMsg);
                                }
                                else
                                {
                                    NsWriteLine(cmd, string.Format("Log enabled {0} settings are persisted even if the service is restarted", logToFile));
                                }

                                // send set debug on/off to all the ssoclient/event log monitor connections
                                if (cmd.cmdArray.Length >= 2)
                                {
                                    // The forwarded command is rebuilt as 'set debug on' or 'set
                                    // debug off' from logToFile alone. 'set debug verbose'
                                    // therefore forwards the current file-logging state, and
                                    // verbose itself never reaches the clients.
                                    string subCmd = logToFile ? "on" : "off";
                                    string command = string.Format("{0} {1} {2}\n", cmd.cmdArray[0], cmd.cmdArray[1], subCmd);
                                    MyCommand myCmd = new MyCommand(command);                                    
                                    // Each of the three client dictionaries is handled the same
                                    // way under its own lock. Connected entries get the command;
                                    // disconnected ones are collected, then closed and removed.
                                    lock (parent.scctDict)
                                    {
                                        List<string> closeIpList = new List<string>();
                                        foreach (KeyValuePair<string, SSOClientConnection> pair in parent.scctDict)
                                        {
                                            if (pair.Value.tcpSSOClient.Connected)
                                            {
                                                int ret = pair.Value.runCommand(myCmd, connection_no);
                                                if (ret != (int)MyCommandResponse.MyCommandOk)
                                                {
                                                    log("{0}[set debug]Failed to execute command '{1}' to SSO Client {2}", "[Received] ",
                                                            cmd.originalCommand, pair.Value.IP);
                                                }
                                            }else {
                                                // Removal waits until after the foreach, because
                                                // changing a Dictionary while enumerating it throws
                                                // InvalidOperationException.
                                                closeIpList.Add(pair.Key);
                                            }
                                        }
                                        foreach (string s in closeIpList)
                                        {
                                            // CloseConnection is called before the entry is
                                            // removed, so a dropped connection is shut down and
                                            // not just forgotten.
                                            parent.scctDict[s].CloseConnection();
                                            parent.scctDict.Remove(s);
                                        }
                                    }
                                    lock (parent.ELMDict)
                                    {
                                        List<string> closeIpList = new List<string>();
                                        foreach (KeyValuePair<string, EventLogMonitorConnection> pair in parent.ELMDict)
                                        {
                                            if (pair.Value.tcpSSOClient.Connected)
                                            {
                                                int ret = pair.Value.runCommand(myCmd, connection_no);
                                                if (ret != (int)MyCommandResponse.MyCommandOk)
                                                {
                                                    log("Failed to execute command '{0}' to SSO Client {1}", cmd.originalCommand, pair.Value.IP);
                                                }
                                            }
                                            else {
                                                closeIpList.Add(pair.Key);
                                            }
                                        }
                                        foreach (string s in closeIpList)
                                        {
                                            parent.ELMDict[s].CloseConnection();
                                            parent.ELMDict.Remove(s);
                                        }
                                    }
                                    lock (parent.EMDict)
                                    {
                                        List<string> closeIpList = new List<string>();
                                        foreach (KeyValuePair<string, ExchangeMonitorConnection> pair in parent.EMDict)
                                        {
                                            if (pair.Value.tcpSSOClient.Connected)
                                            {
                                                int ret = pair.Value.runCommand(myCmd, connection_no);
                                                if (ret != (int)MyCommandResponse.MyCommandOk)
                                                {
                                                    log("Failed to execute command '{0}' to SSO Client {1}", cmd.originalCommand, pair.Value.IP);
                                                }
                                            }
                                            else {
                                                closeIpList.Add(pair.Key);
                                            }
                                        }
                                        foreach (string s in closeIpList)
                                        {
                                            parent.EMDict[s].CloseConnection();
                                            parent.EMDict.Remove(s);
                                        }
                                    }
                                }

                            } else if (cmd.cmdArray[1].Equals("domain")) { // set domain

                                // The reply stays ERROR only when the third token is null; every
                                // other path below replaces it.
                                string retValue = "ERROR";

                                // domainFilterLock is held for the whole update and the broadcast,
                                // so a second set domain cannot interleave its filter change with
                                // this forwarding.
                                lock (parent.domainFilterLock) {
                                    bool resetDomainFilter = false;
                                    // 'set domain' with no value clears the filter. load config
                                    // and load eventlogmonitors use this form to clear the filter
                                    // on every client.
                                    if (cmd.cmdArray.Length == 2) {
                                        retValue = "OK - domain filter is off";
                                        parent.domainFilter = "";
                                        resetDomainFilter = true;
                                    } else {
                                        string domain = cmd.cmdArray[2];
                                        if (domain != null)
                                        {
                                            domain = domain.Trim();
                                            // Upper-casing with a fixed en-US culture makes the
                                            // result independent of the machine's current culture.
                                            domain = domain.ToUpper(new System.Globalization.CultureInfo("en-US"));

                                            // The local AD domain is always brought into the
                                            // simple format from getDomainWithSimpleADFormat. The
                                            // requested value is converted only when it is written
                                            // as a distinguished name starting with 'DC='.
                                            string simpleLocalDomain = parent.getDomainWithSimpleADFormat(parent.thisComputersDomain);

                                            string simpleFilterDomain = domain;
                                            if (domain.StartsWith("DC="))
                                            {
                                                simpleFilterDomain = parent.getDomainWithSimpleADFormat(domain);
                                            }

                                            // A match with the local domain, either as given or in
                                            // the simple format, is replaced by the local NetBIOS
                                            // domain name. The filter that is stored and forwarded
                                            // is therefore the NetBIOS form.
                                            if ((parent.thisComputersDomain == domain) ||
                                                (simpleLocalDomain == simpleFilterDomain))
                                            {
                                                domain = parent.thisComputersNetBIOSDomain;
                                            }

                                            // The reply is OK only when thisComputersDomain is set
                                            // and the resulting filter equals the local NetBIOS
                                            // domain. Any other value gets an ERROR message that
                                            // names both domains.
                                            if (parent.thisComputersDomain != null && (parent.thisComputersNetBIOSDomain == domain))
                                            {
                                                retValue = "OK - domain is " + domain;
                                            }
                                            else
                                            {
                                                retValue = "ERROR - filter domain '" + domain + "' does not match local computer domain '" + parent.thisComputersDomain + "'.";
                                            }

                                            // The filter is stored and forwarded even when the
                                            // reply built above is an ERROR message.
                                            parent.domainFilter = domain;
                                            log("{0}[set domain] setting domainFilter='{1}'", "[Received] ", parent.domainFilter);
                                            resetDomainFilter = true;
                                        }
                                    } // else


                                    // When the filter has been turned off with set domainfilter,
                                    // the new value is parked in domainFilterBackup and the live
                                    // filter is emptied. Clients then receive an empty filter
                                    // until the filter is turned on again.
                                    if (resetDomainFilter)
                                    {
                                        // Taking domainFilterLock a second time on the same thread
                                        // is allowed, because .NET monitor locks are re-entrant.
                                        lock (parent.domainFilterLock)
                                        {                                            
                                            if (parent.turnOffDomainFilter)
                                            {
                                                parent.domainFilterBackup = parent.domainFilter;
                                                parent.domainFilter = "";
                                            }
                                        }
                                    }

                                    // send set domain to all the ssoclient connections
                                    if (cmd.cmdArray.Length >= 2)
                                    {
                                        // The forwarded command carries the filter as it stands
                                        // after the steps above. With the filter turned off, it is
                                        // 'set domain ' with an empty value.
                                        string command = string.Format("{0} {1} {2}", cmd.cmdArray[0], cmd.cmdArray[1], parent.domainFilter);
                                        MyCommand myCmd = new MyCommand(command);
                                        lock (parent.scctDict)
                                        {
                                            List<string> closeIpList = new List<string>();
                                            foreach (KeyValuePair<string, SSOClientConnection> pair in parent.scctDict)
                                            {
                                                if (pair.Value.tcpSSOClient.Connected)
                                                {
                                                    int ret = pair.Value.runCommand(myCmd, connection_no);
                                                    if (ret != (int)MyCommandResponse.MyCommandOk)
                                                    {
                                                        log("{0}[set domain] Failed to execute command '{1}' to SSO Client {2}", "[Received] ",
                                                            cmd.originalCommand, pair.Value.IP);
                                                    }
                                                    else {
                                                        // Each client that accepts the command is logged
                                                        // together with the new filter value.
                                                        log("{0}SSO Client {1} domain filter is changed to '{2}'", "[Received] ", pair.Value.IP, parent.domainFilter);
                                                    }
                                                }
                                                else {
                                                    closeIpList.Add(pair.Key);
                                                }
                                            }
                                            foreach (string s in closeIpList)
                                            {
                                                parent.scctDict[s].CloseConnection();
                                                parent.scctDict.Remove(s);
                                            }
                                        }
                                        lock (parent.ELMDict)
                                        {
                                            List<string> closeIpList = new List<string>();
                                            foreach (KeyValuePair<string, EventLogMonitorConnection> pair in parent.ELMDict)
                                            {
                                                if (pair.Value.tcpSSOClient.Connected)
                                                {
                                                    int ret = pair.Value.runCommand(myCmd, connection_no);
                                                    if (ret != (int)MyCommandResponse.MyCommandOk)
                                                    {
                                                        log("Failed to execute command '{0}' to SSO Client {1}", cmd.originalCommand, pair.Value.IP);
                                                    }
                                                    else {
                                                        log("SSO Client {0} domain filter is changed to '{1}'", pair.Value.IP, parent.domainFilter);
                                                    }
                                                }
                                                else {
                                                    closeIpList.Add(pair.Key);
                                                }
                                            }
                                            foreach (string s in closeIpList)
                                            {
                                                parent.ELMDict[s].CloseConnection();
                                                parent.ELMDict.Remove(s);
                                            }
                                        }

                                        lock (parent.EMDict)
                                        {
                                            List<string> closeIpList = new List<string>();
                                            foreach (KeyValuePair<string, ExchangeMonitorConnection> pair in parent.EMDict)
                                            {
                                                if (pair.Value.tcpSSOClient.Connected)
                                                {
                                                    int ret = pair.Value.runCommand(myCmd, connection_no);
                                                    if (ret != (int)MyCommandResponse.MyCommandOk)
                                                    {
                                                        log("Failed to execute command '{0}' to SSO Client {1}", cmd.originalCommand, pair.Value.IP);
                                                    }
                                                    else {
                                                        log("SSO Client {0} domain filter is changed to '{1}'", pair.Value.IP, parent.domainFilter);
                                                    }
                                                }
                                                else {
                                                    closeIpList.Add(pair.Key);
                                                }
                                            }
                                            foreach (string s in closeIpList)
                                            {
                                                parent.EMDict[s].CloseConnection();
                                                parent.EMDict.Remove(s);
                                            }
                                        }
                                    }
                                } // lock
                                // The reply is written only after forwarding has finished and the
                                // lock has been released.
                                NsWriteLine(cmd, retValue);
                            } else if (cmd.cmdArray[1].Equals("domainfilter")) { // set domain filter on/off
                                string retString = "ERROR";
                                string onOff = "";
                                // nextTurnOffValue starts at the current state. An unrecognized
                                // third token such as 'maybe' leaves it unchanged, so the command
                                // gets an ERROR reply and then takes the no-change return.
                                bool nextTurnOffValue = parent.turnOffDomainFilter;
                                // A bare 'set domainfilter' means off.
                                if (cmd.cmdArray.Length == 2) {
                                    onOff = "off";
                                    retString = "OK - domain filter is turned off";
                                    nextTurnOffValue = true;
                                } else if (cmd.cmdArray.Length == 3) {
                                    string tmpOnOff = cmd.cmdArray[2];
                                    if (tmpOnOff == "on") {
                                        onOff = cmd.cmdArray[2];
                                        nextTurnOffValue = false;
                                        retString = "OK - domain filter is turned on";
                                    }
                                    else if (tmpOnOff == "off") {
                                        onOff = cmd.cmdArray[2];
                                        nextTurnOffValue = true;
                                        retString = "OK - domain filter is turned off";
                                    }
                                }
                                // The reply goes out before the change is applied or saved.
                                NsWriteLine(cmd, retString);

                                // A request that would not change the state returns true here, so
                                // no registry write or client broadcast happens.
                                if (nextTurnOffValue == parent.turnOffDomainFilter) {
                                    string strDomainFilter = parent.turnOffDomainFilter ? "off" : "on";
                                    log("{0}[set domainfilter] No change, domain filter turn on/off status is the same with the original one '{1}'", 
                                        "[Received] ", strDomainFilter);
                                    return true;
                                }


                                // Reaching this line means one of the on/off branches ran, because
                                // any other input kept nextTurnOffValue equal to the current
                                // state. onOff is therefore not empty, and the block below runs.
                                parent.turnOffDomainFilter = nextTurnOffValue;

                                if (onOff.Length > 0) {
                                    log("[Received] " + retString);
                                    Registry_Ops reg_Ops = new Registry_Ops();
                                    string exceptionString = "";

                                    // The choice is saved as the string on or off named
                                    // DomainFilter, under the same registry key as LogEnabled; a
                                    // write failure is only logged.
                                    bool ret = reg_Ops.SetValue(
                                        "HKEY_CURRENT_USER\\Software\\SyriRio\\SSOAgent",
                                        "DomainFilter",
                                        onOff,
                                        RegistryValueKind.String,
                                        ref exceptionString);

                                    if (!ret) {
                                        log("{0}[set domainfilter] Registry writing exception occurred, exp={1}", "[Received] ", exceptionString);
                                    }

                                    // The change reaches the clients by running 'set domain'
                                    // through this method. Turning off sends the live filter,
                                    // which that branch moves to domainFilterBackup and replaces
                                    // with an empty filter. Turning on sends the backup, which
                                    // becomes the live filter again.
                                    string setDomainCommand;
                                    if (parent.turnOffDomainFilter) {
                                        setDomainCommand = string.Format("set domain {0}", parent.domainFilter);
                                    }
                                    else {
                                        setDomainCommand = string.Format("set domain {0}", parent.domainFilterBackup);
                                    }

                                    // send set domain to all the ssoclient/event log monitor connections
                                    runCommand(new MyCommand(setDomainCommand));
                                }

                            } else if (cmd.cmdArray[1].Equals("error") && cmd.cmdArray.Length > 2 && cmd.cmdArray[2].Equals("long")) {
                                // 'set error long' builds one reply line from a fixed user entry
                                // followed by 44 numbered group entries, giving a very long line.
                                // No setting is changed.
                                StringBuilder sb = new StringBuilder();
                                sb.Append("user=john");
                                for (int i = 0; i < 44; i++) {
                                    sb.AppendFormat(" group=this is an extreeeeeeeeeeeemly long group {0}", i);
                                }
                                NsWriteLine(cmd, sb.ToString());
                            } else {
                                // command not recognized
                                NsWriteLine(cmd, "ERROR");
                            }
                        } else if (cmd.cmdArray[0].Equals("get") && cmd.cmdArray.Length > 1 && cmd.cmdArray[1].Equals("timeout")) { // get timeout
                            // Reports the cache timeout shared through the static
                            // ServerInfo.cacheTimeout.
                            NsWriteLine(cmd, "Timeout=" + ServerInfo.cacheTimeout);
                            log("{0}[get timeout] ='{1}'", "[Received] ", ServerInfo.cacheTimeout);
                        } else if (cmd.cmdArray[0].Equals("get") && cmd.cmdArray.Length > 1 && cmd.cmdArray[1].Equals("domain")) { // get domain
                            string retString;
                            // While the filter is turned off, the saved backup is shown with a
                            // status note, since set domain empties the live filter in that state.
                            if (parent.turnOffDomainFilter) {
                                retString = string.Format("domainFilter={0}, status=turned OFF", parent.domainFilterBackup);
                                NsWriteLine(cmd, retString);
                            } else {
                                retString = string.Format("domainFilter={0}", parent.domainFilter);
                                NsWriteLine(cmd, retString);
                            }
                            // A second line always shows the local AD and NetBIOS domain names
                            // that set domain compares against.
                            retString = string.Format("  [ AD domain={0}, NetBIOS domain={1} ]", parent.thisComputersDomain, parent.thisComputersNetBIOSDomain);
                            NsWriteLine(cmd, retString);
                            
                        } else if (cmd.cmdArray[0].Equals("get") && cmd.cmdArray.Length > 1 && cmd.cmdArray[1].Equals("alive")) {
                            // get alive replies 'alive'. With exactly two tokens on a non-telnet
                            // connection, it has already made this the ADMD connection near the
                            // top of the method.
                            NsWriteLine(cmd, "alive");
                            if (isADMDConnection_ && parent.clearCache == (int)ClearCache.Unset) {
                                parent.clearCache = (int)ClearCache.Off;
                                log("[{0}]:[{1}]:ADMD is old version before 12.2", connection_no, remoteHost);
                            }
                        } // get status
                        else if (cmd.cmdArray[0].Equals("get") && cmd.cmdArray.Length > 1 && cmd.cmdArray[1].Equals("status"))
                        {                            
                            // The thread pool figures start at 0 and stay 0 if any ThreadPool call
                            // throws; the error is only logged.
                            int nMaxWorkThreads = 0;
                            int nMaxIOThreads = 0;
                            int nMinWorkThreads = 0;
                            int nMinIOThreads = 0;
                            int nFreeWorkThreads = 0;
                            int nFreeIOThreads = 0;

                            try
                            {
                                ThreadPool.GetMaxThreads(out nMaxWorkThreads, out nMaxIOThreads);
                                ThreadPool.GetMinThreads(out nMinWorkThreads, out nMinIOThreads);
                                ThreadPool.GetAvailableThreads(out nFreeWorkThreads, out nFreeIOThreads);
                            }
                            catch (Exception e)
                            {
                                log("{0}[get status] Exception occurred when get thread pool info. Detail:{1}", "[Received] ", e.Message);
                            }
                            
                            string curLogStatus = string.Format("Log enabled: {0}", logToFile ? "Yes" : "No");
                            // The API number shown is 2 when ServerInfo.enableAPIV2 is 1, and 1
                            // for any other value.
                            string curAPIStatus = string.Format("Event Log Monitor API: {0}", ServerInfo.enableAPIV2 == 1 ? 2 : 1);
                            string curThreadPoolInfo = string.Format("Thread Pool threads: Available/Max/Min worker:{0}/{1}/{2}, Available/Max/Min I/O:{3}/{4}/{5}",
                                                                    nFreeWorkThreads, nMaxWorkThreads, nMinWorkThreads, 
                                                                    nFreeIOThreads, nMaxIOThreads, nMinIOThreads);
                            string curKeepAliveInfo = string.Format("Keep-alive interval:{0}, Keep-alive timeout:{1}", parent.keepAliveInterval, parent.keepAliveTimeout);
                            // A plain 'get status' prints summary counts. 'get status detail' and
                            // 'get status info' print the full lists. Any other form replies
                            // ERROR.
                            if (cmd.cmdArray.Length == 2)
                            {
                                int nConns = 0;
                                int nServers = parent.servers.Count;
                                int nActive = 0;
                                int nThreadAlive = 0;
                                try
                                {
                                    // Active counts connections whose isRunning is set, and
                                    // nThreadAlive counts those whose thread is still alive. Both
                                    // can be lower than the total once connections stop.
                                    nConns = parent.mctsList.Count;
                                    for (int i = 0; i < parent.mctsList.Count; i++)
                                    {
                                        MyConnectionThread mct = parent.mctsList[i];
                                        if (mct.isRunning)
                                        {
                                            nActive++;
                                        }
                                        if (mct.thread.IsAlive)
                                        {
                                            nThreadAlive++;
                                        }
                                    } 

                                    // The output order is fixed: log status, keep-alive, API
                                    // version, thread pool, then the connection counts.
                                    NsWriteLine(cmd, curLogStatus);
                                    NsWriteLine(cmd, curKeepAliveInfo);
                                    NsWriteLine(cmd, curAPIStatus);
                                    NsWriteLine(cmd, curThreadPoolInfo);
                                    // SocketConnections counts every entry of mctsList, including
                                    // ones that are no longer running.
                                    NsWriteLine(cmd, "SocketConnections=" + nConns + " Active=" + nActive + " nThreadAlive=" + nThreadAlive);
                                    NsWriteLine(cmd, "TrackedIps=" + nServers);

                                    // The three client connection counts are read from scctDict,
                                    // ELMDict and EMDict at the moment of the call.
                                    int nSSOClientConnections = parent.scctDict.Count;
                                    int nEventLogMonitorConnections = parent.ELMDict.Count;
                                    int nExchangeMonitorConnections = parent.EMDict.Count;
                                    NsWriteLine(cmd, "SSOClientConnections=" + nSSOClientConnections);
                                    NsWriteLine(cmd, "EventLogMonitorConnections=" + nEventLogMonitorConnections);
                                    NsWriteLine(cmd, "ExchangeMonitorConnections=" + nExchangeMonitorConnections);

                                    // The capacity figure in the output is the fixed number 64.
                                    string strTmp = string.Format("Monitor status: pending={0}, processing={1}, capacity={2}",
                                        parent.pendingList.Count, parent.processingList.Count, 64);
                                    NsWriteLine(cmd, strTmp);
                                }
                                catch (Exception e)
                                {
                                    log("{0}[get status] Exception occurred in get status command. Detail:{1}", "[Received] ", e.Message);
                                }
                                
                            }
                            else if (cmd.cmdArray.Length == 3)
                            {
                                // 'info' differs from 'detail' by adding the domain column to the
                                // authentication details and a closing '5  OK' line.
                                if (cmd.cmdArray[2] == "detail" || cmd.cmdArray[2] == "info")
                                {
                                    try
                                    {
                                        NsWriteLine(cmd, curLogStatus);
                                        NsWriteLine(cmd, curKeepAliveInfo);
                                        NsWriteLine(cmd, curThreadPoolInfo);
                                        string strTmp = string.Format("## Connected Fireware/Telnet list: {0}", parent.mctsList.Count);
                                        NsWriteLine(cmd, strTmp);
                                        // Only connections that are still running are listed,
                                        // though the header counts all of mctsList.
                                        for (int i = 0; i < parent.mctsList.Count; i++)
                                        {
                                            MyConnectionThread mct = parent.mctsList[i];
                                            if (mct.isRunning)
                                            {
                                                // {0,11} right-aligns the connection number in 11
                                                // characters.
                                                NsWriteLine(cmd, string.Format("No. [{0,11}]: {1}", mct.connection_no, mct.remoteHost));
                                            }
                                        }


                                        NsWriteLine(cmd, "");
                                        strTmp = string.Format("## SSO Client connections list: {0}", parent.scctDict.Count);
                                        NsWriteLine(cmd, strTmp);
                                        lock (parent.scctDict)
                                        {
                                            foreach (KeyValuePair<string, SSOClientConnection> pair in parent.scctDict)
                                            {
                                                NsWriteLine(cmd, string.Format("{0} Version:{1}", pair.Value.IP, pair.Value.clientVersion));
                                            }
                                        }

                                        NsWriteLine(cmd, "");
                                        // The per-domain monitor lists come from DomainELMs_Dict
                                        // and DomainEMs_Dict; the live connections come from
                                        // ELMDict and EMDict.
                                        strTmp = string.Format("## Event Log Monitor domains count: {0}", parent.DomainELMs_Dict.Count);
                                        NsWriteLine(cmd, strTmp);
                                        lock (parent.DomainELMs_Dict)
                                        {
                                            // Each domain line joins its monitors' IPInfoString()
                                            // values with ', '. For example, two monitors give
                                            // 'DOMAIN: a, b'.
                                            foreach (KeyValuePair<string, List<EventLogMonitor>> pair in parent.DomainELMs_Dict)
                                            {
                                                string strLog = string.Format("{0}: ", pair.Key);
                                                string strIPs = "";
                                                foreach (EventLogMonitor elmTmp in pair.Value)
                                                {
                                                    if (strIPs.Length > 0)
                                                    {
                                                        strIPs = strIPs + ", ";
                                                    }
                                                    strIPs = strIPs + elmTmp.IPInfoString();
                                                }
                                                strLog = strLog + strIPs;
                                                NsWriteLine(cmd, strLog);
                                            }
                                        }

                                        NsWriteLine(cmd, "");
                                        strTmp = string.Format("## Event Log Monitor connections list: {0}", parent.ELMDict.Count);
                                        NsWriteLine(cmd, strTmp);
                                        lock (parent.ELMDict)
                                        {
                                            foreach (KeyValuePair<string, EventLogMonitorConnection> pair in parent.ELMDict)
                                            {
                                                // The version has ', ' replaced by '.', so a version
                                                // reported as '1, 2, 3, 4' prints as 1.2.3.4. SSO
                                                // client versions above are printed unchanged.
                                                NsWriteLine(cmd, string.Format("{0} Version:{1}", pair.Value.IP, pair.Value.clientVersion.Replace(", ", ".")));
                                            }
                                        }

                                        NsWriteLine(cmd, "");
                                        strTmp = string.Format("## Exchange Monitor domains count: {0}", parent.DomainEMs_Dict.Count);
                                        NsWriteLine(cmd, strTmp);
                                        lock (parent.DomainEMs_Dict)
                                        {
                                            foreach (KeyValuePair<string, List<ExchangeMonitor>> pair in parent.DomainEMs_Dict)
                                            {
                                                string strLog = string.Format("{0}: ", pair.Key);
                                                string strIPs = "";
                                                foreach (ExchangeMonitor emTmp in pair.Value)
                                                {
                                                    if (strIPs.Length > 0)
                                                    {
                                                        strIPs = strIPs + ", ";
                                                    }
                                                    strIPs = strIPs + emTmp.IPInfoString();
                                                }
                                                strLog = strLog + strIPs;
                                                NsWriteLine(cmd, strLog);
                                            }
                                        }

                                        NsWriteLine(cmd, "");
                                        strTmp = string.Format("## Exchange Monitor connections list: {0}", parent.EMDict.Count);
                                        NsWriteLine(cmd, strTmp);
                                        lock (parent.EMDict)
                                        {
                                            foreach (KeyValuePair<string, ExchangeMonitorConnection> pair in parent.EMDict)
                                            {
                                                NsWriteLine(cmd, string.Format("{0} Version:{1}", pair.Value.IP, pair.Value.clientVersion.Replace(", ", ".")));
                                            }
                                        }

                                        NsWriteLine(cmd, "");
                                        // The pending list shows the target of each queued get
                                        // user request; the processing list shows each entry's
                                        // getProcessingInfo().
                                        strTmp = string.Format("## Pending IP list: {0}", parent.pendingList.Count);
                                        NsWriteLine(cmd, strTmp);
                                        for (int i = 0; i < parent.pendingList.Count; i++)
                                        {
                                            NsWriteLine(cmd, parent.pendingList[i].server);
                                        }

                                        NsWriteLine(cmd, "");
                                        strTmp = string.Format("## Processing IP list: {0}", parent.processingList.Count);
                                        NsWriteLine(cmd, strTmp);
                                        for (int i = 0; i < parent.processingList.Count; i++)
                                        {
                                            NsWriteLine(cmd, parent.processingList[i].getProcessingInfo());
                                        }

                                        // Successful authentications are counted by source.
                                        // Entries whose strFrom is none of AD, ELM, EM or
                                        // SSOClient add only to the total printed below.
                                        int adAuthCount = 0;
                                        int elmAuthCount = 0;
                                        int emAuthCount = 0;
                                        int sscAuthCount = 0;
                                        lock (parent.cmdAuthSuccessDict)
                                        {
                                            foreach (KeyValuePair<string, stCmdAuthStatus> pairTmp in parent.cmdAuthSuccessDict)
                                            {
                                                stCmdAuthStatus  entryTmp = pairTmp.Value;
                                                if (entryTmp.strFrom == "AD")
                                                {
                                                    adAuthCount++;
                                                }
                                                else if (entryTmp.strFrom == "ELM")
                                                {
                                                    elmAuthCount++;
                                                }
                                                else if (entryTmp.strFrom == "EM")
                                                {
                                                    emAuthCount++;
                                                }
                                                else if (entryTmp.strFrom == "SSOClient")
                                                {
                                                    sscAuthCount++;
                                                }
                                            }
                                        }

                                        NsWriteLine(cmd, "");
                                        NsWriteLine(cmd, "## Authentication Info:");
                                        strTmp = string.Format(" Success: {0}. From ELM:{1}, EM:{2}, SSO Client:{3}, AD:{4}",
                                                                parent.cmdAuthSuccessDict.Count, elmAuthCount, emAuthCount, sscAuthCount, adAuthCount);
                                        NsWriteLine(cmd, strTmp);
                                        strTmp = string.Format(" Failed: {0}", parent.cmdAuthFailedDict.Count);
                                        NsWriteLine(cmd, strTmp);
                                        strTmp = string.Format(" Others: {0}", parent.cmdAuthOtherDict.Count);
                                        NsWriteLine(cmd, strTmp);

                                        NsWriteLine(cmd, "");
                                        NsWriteLine(cmd, "## Authentication Details:");
                                        NsWriteLine(cmd, "[Success]:");
                                        lock (parent.cmdAuthSuccessDict)
                                        {
                                            foreach (KeyValuePair<string, stCmdAuthStatus> pairTmp in parent.cmdAuthSuccessDict)
                                            {
                                                stCmdAuthStatus entryTmp = pairTmp.Value;
                                                strTmp = "";
                                                // AD entries are printed without the IP:port part
                                                // shown for other sources. For other sources, an
                                                // empty strIP prints as '-'.
                                                if (entryTmp.strFrom.CompareTo("AD") == 0)
                                                {
                                                    if (cmd.cmdArray[2] == "info")
                                                    {
                                                        // The format pads fields to fixed widths; for
                                                        // example, {0,-15} left-aligns the user's address in
                                                        // 15 characters, so the lines form columns.
                                                        strTmp = string.Format("{0,-15} - {1,-12}, {2}, {3, -9}. Last Auth: {4}",
                                                            entryTmp.strUserIP, entryTmp.strUserName, entryTmp.strDomain, entryTmp.strFrom, entryTmp.getDatetimeString());
                                                    }
                                                    else
                                                    {
                                                        strTmp = string.Format("{0,-15} - {1,-12}, {2,-9}. Last Auth: {3}",
                                                                                                entryTmp.strUserIP, entryTmp.strUserName, entryTmp.strFrom, entryTmp.getDatetimeString());
                                                    }
                                                               
                                                }
                                                else
                                                {
                                                    if (cmd.cmdArray[2] == "info")
                                                    {
                                                        strTmp = string.Format("{0,-15} - {1,-12}, {2}, {3,-9}({4}:{5}). Last Auth: {6}",
                                                            entryTmp.strUserIP, entryTmp.strUserName, entryTmp.strDomain, entryTmp.strFrom,
                                                            (0 == entryTmp.strIP.Length ? "-" : entryTmp.strIP), entryTmp.nPort, entryTmp.getDatetimeString());

                                                    }
                                                    else
                                                    {
                                                        strTmp = string.Format("{0,-15} - {1,-12}, {2,-9}({3}:{4}). Last Auth: {5}",
                                                            entryTmp.strUserIP, entryTmp.strUserName, entryTmp.strFrom,
                                                            (0 == entryTmp.strIP.Length ? "-" : entryTmp.strIP), entryTmp.nPort, entryTmp.getDatetimeString());
                                                    }  
                                                }
                                            
                                                NsWriteLine(cmd, strTmp);
                                            }
                                        }
                                        
                                        
                                        // The closing '5  OK' line is written only for the info
                                        // form.
                                        if (cmd.cmdArray[2] == "info")
                                        {
                                            NsWriteLine(cmd, "5  OK"); // for cmd get status info
                                        }
                                        
                                    }
                                    catch (Exception e)
                                    {
                                        // An exception ends the output early. The client keeps the
                                        // lines already written, and nothing in the output marks
                                        // the cut.
                                        log("{0}[get detail] Exception occurred in get status detail command. Detail:{1}", "[Received] ", e.Message);
                                    }
                                }
                                else
                                {
                                    NsWriteLine(cmd, "ERROR");
                                }
                            }
                            else
                            {
                                NsWriteLine(cmd, "ERROR");
                            }
                            
                        } //get user
                        else if (cmd.cmdArray[0].Equals("get") && cmd.cmdArray.Length > 2 && cmd.cmdArray[1].Equals("user")) {
                            // get user queues the lookup instead of answering it, and no reply is
                            // written in this branch.
                            string serverIP = cmd.cmdArray[2];

                            // The address is checked only on connections reported as telnet; other
                            // connections may pass any token. A bad address on telnet returns at
                            // once with an error line.
                            if (isTelnetConnection && 
                                !isValidIPstring(serverIP) )
                            {
                                NsWriteLine(cmd, string.Format("Invalid IP Address in command: '{0}'", cmd.originalCommand));

                                return true;
                            }

                            GetUserCommandParams gucp = new GetUserCommandParams(Guid.NewGuid().ToString());
                            gucp.server = serverIP;
                            gucp.port = SSO_CLIENT_PORT;
                            gucp.dest_server = gucp.server;
                            gucp.dest_port = gucp.port;
                            gucp.parent = this.parent;
                            gucp.conThread = this;
                            // Unlike add users, the received command itself is stored, so its
                            // original text and any prefix travel with the request.
                            gucp.cmd = cmd;
                            int pendingIndex = -1;
                            try
                            {
                                lock (parent.pendingList)
                                {
                                    pendingIndex = parent.pendingList.FindIndex(gucp.findMatchWithIP);
                                }
                            }
                            catch (Exception)
                            {
                                // As in add users, a lookup that throws counts as a duplicate, and
                                // the request is dropped.
                                pendingIndex = 0;
                            }

                            if (pendingIndex == -1)
                            {
                                lock (parent.pendingList)
                                {
                                   parent.pendingList.Add(gucp);
                                }
                            }
                            else {
                                log("{0} {1} a same command already exists in the pending list, discard: '{2}'", "[Received] ", "[Get User Command] ", cmd.originalCommand);
                            }
                        } //get version
                        else if (cmd.cmdArray[0].Equals("get") && cmd.cmdArray.Length == 3 && cmd.cmdArray[1].Equals("version"))
                        {
                            string serverIP = cmd.cmdArray[2];

                            // 'get version all' forwards 'get version <ip>' to every connected
                            // client in all three dictionaries. Each dictionary has its own try
                            // block, so a failure in one does not stop the others.
                            if (serverIP == "all")
                            {
                                try
                                {
                                    lock (parent.scctDict)
                                    {
                                        foreach (KeyValuePair<string, SSOClientConnection> pair in parent.scctDict)
                                        {
                                            SSOClientConnection sscc = pair.Value;
                                            if (sscc.tcpSSOClient.Connected)
                                            {
                                                // The return code is ignored here. Disconnected
                                                // entries are neither reported nor removed.
                                                sscc.runCommand(new MyCommand(string.Format("get version {0}", sscc.IP)), connection_no);
                                            }
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    log("{0}[get version] all SSO Client: Exception occurred in get version all command. Details:{1}", "[Received] ", e.Message);
                                }

                                try
                                {
                                    lock (parent.ELMDict)
                                    {
                                        foreach (KeyValuePair<string, EventLogMonitorConnection> pair in parent.ELMDict)
                                        {
                                            EventLogMonitorConnection elm = pair.Value;
                                            if (elm.tcpSSOClient.Connected)
                                            {
                                                elm.runCommand(new MyCommand(string.Format("get version {0}", elm.IP)), connection_no);
                                            }
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    log("ELM: Exception occurred in get version all command. Details:{0}", e.Message);
                                }

                                try
                                {
                                    lock (parent.EMDict)
                                    {
                                        foreach (KeyValuePair<string, ExchangeMonitorConnection> pair in parent.EMDict)
                                        {
                                            ExchangeMonitorConnection em = pair.Value;
                                            if (em.tcpSSOClient.Connected)
                                            {
                                                em.runCommand(new MyCommand(string.Format("get version {0}", em.IP)), connection_no);
                                            }
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    log("EM: Exception occurred in get version all command. Details:{0}", e.Message);
                                }

                                // Returns early with keepConnection, which is still true here, so
                                // the single-address code below is skipped.
                                return keepConnection;
                            }
   
                            try
                            {
                                // For one address, each of the three dictionaries is checked, and
                                // the received command is forwarded unchanged to every connected
                                // match. An address known to more than one dictionary gets the
                                // command more than once.
                                bool sscFound = parent.scctDict.ContainsKey(serverIP);
                                if (sscFound)
                                {
                                    lock (parent.scctDict)
                                    {
                                        SSOClientConnection sscc = parent.scctDict[serverIP];
                                        if (sscc.tcpSSOClient.Connected)
                                        {
                                            int ret = sscc.runCommand(cmd, connection_no);
                                            if (ret != (int)MyCommandResponse.MyCommandOk)
                                            {
                                                log("{0}[get version] IP SSO Client: Run command failed. Command:{1}", "[Received] ", cmd.originalCommand);
                                            }
                                        }
                                        else {
                                            // A known but disconnected entry counts as not found,
                                            // so it can lead to the 'No connected client' reply.
                                            sscFound = false;
                                        }
                                    }
                                }


                                bool elmFound = parent.ELMDict.ContainsKey(serverIP);
                                if (elmFound)
                                {
                                    lock (parent.ELMDict)
                                    {
                                        EventLogMonitorConnection elmConnection = parent.ELMDict[serverIP];
                                        if (elmConnection.tcpSSOClient.Connected)
                                        {
                                            int ret = elmConnection.runCommand(cmd, connection_no);
                                            if (ret != (int)MyCommandResponse.MyCommandOk)
                                            {
                                                log("Event Log Monitor: Run command failed. Command:{0}", cmd.originalCommand);
                                            }
                                        }
                                        else {
                                            elmFound = false;
                                        }
                                    }
                                }

                                bool emFound = parent.EMDict.ContainsKey(serverIP);
                                if (emFound)
                                {
                                    lock (parent.EMDict)
                                    {
                                        ExchangeMonitorConnection emConnection = parent.EMDict[serverIP];
                                        if (emConnection.tcpSSOClient.Connected)
                                        {
                                            int ret = emConnection.runCommand(cmd, connection_no);
                                            if (ret != (int)MyCommandResponse.MyCommandOk)
                                            {
                                                log("Exchange Monitor: Run command failed. Command:{0}", cmd.originalCommand);
                                            }
                                        }
                                        else
                                        {
                                            emFound = false;
                                        }
                                    }
                                }                                
                                
                                // The explicit reply is written only when no dictionary held a
                                // connected entry for the address; otherwise nothing is written in
                                // this branch.
                                if (!sscFound && !elmFound && !emFound)
                                {
                                    NsWriteLine(cmd, string.Format("No connected client:{0}. Ignore get version <IP> command", serverIP));
                                }
                            }
                            catch (Exception e) {
                                log("{0}[get version] Exception occurred in get version command. Details:{1}", "[Received] ", e.Message);                                                                
                            }                        
                        }// get clear cache status
                        else if (cmd.cmdArray[0].Equals("get") && cmd.cmdArray.Length > 3 && cmd.cmdArray[1].Equals("clear") && cmd.cmdArray[2].Equals("cache") && cmd.cmdArray[3].Equals("status"))
                        {
                            try {
                                // Both values print as numbers; for example, clear_cache shows the
                                // integer stored for ClearCache.On. Each connected event log
                                // monitor is then asked for its own status with 'get clear cache
                                // status <ip>'.
                                NsWriteLine(cmd, string.Format("SSO agent: ADMD_connected={0}, clear_cache={1}", parent.admdConnectionStatus, parent.clearCache));
                                foreach (KeyValuePair<string, EventLogMonitorConnection> pair in parent.ELMDict) {
                                    EventLogMonitorConnection elm = pair.Value;
                                    if (elm.tcpSSOClient.Connected)
                                    {
                                        string str2 = string.Format("get clear cache status {0}\n", elm.IP);
                                        elm.runCommand(new MyCommand(str2), connection_no);
                                    }
                                }
                            } catch (Exception e) {
                                log("{0}[get clear cache] all SSO Client: Exception occurred in get clear cache status command. Details:{1}", "[Received] ", e.Message);
                            }
                        }// get agent log path
                        else if (cmd.cmdArray[0].Equals("get") && cmd.cmdArray.Length > 3 && cmd.cmdArray[1].Equals("agent") && cmd.cmdArray[2].Equals("log") && cmd.cmdArray[3].Equals("path"))
                        {
                            try
                            {
                                // Replies with logPath and a closing '5  OK' line, the same
                                // terminator used by 'get status info'.
                                NsWriteLine(cmd, string.Format("agent log path is: {0}", logPath));
                                NsWriteLine(cmd, "5  OK");                                
                            }
                            catch (Exception e)
                            {
                                log("{0}[get agent log ] all SSO Client: Exception occurred in get agent log path command. Details:{1}", "[Received] ", e.Message);
                            }
                        } // get elm debug status
                        else if (cmd.cmdArray[0].Equals("get") && cmd.cmdArray.Length > 3 && cmd.cmdArray[1].Equals("elm") && cmd.cmdArray[2].Equals("debug") && cmd.cmdArray[3].Equals("status"))
                        {
                            try
                            {
                                // Sends 'get elm debug status <ip>' to each connected event log
                                // monitor; the return codes are not checked.
                                foreach (KeyValuePair<string, EventLogMonitorConnection> pair in parent.ELMDict)
                                {
                                    EventLogMonitorConnection elm = pair.Value;
                                    if (elm.tcpSSOClient.Connected)
                                    {
                                        string str2 = string.Format("get elm debug status {0}\n", elm.IP);
                                        elm.runCommand(new MyCommand(str2), connection_no);
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                log("{0}[get ELM debug status] all SSO Client: Exception occurred in get ELM debug status command. Details:{1}", "[Received] ", e.Message);
                            }
                        }
                        else if (cmd.cmdArray[0].Equals("load")) { // load config
                            if (cmd.cmdArray.Length == 2 && cmd.cmdArray[1].Equals("config")) {
                                // OK is written before the reload, so it acknowledges the request
                                // and does not report the result; load failures are only logged.
                                NsWriteLine(cmd, "OK");
                                log("{0}[load config] Received load config request", "[Received] ");
                                if (parent.loadConfig("AdInfos.xml")) {
                                    log("{0}[load config] Load configuration success", "[Received] ");
                                } else {
                                    log("{0}[load config] Failed to load configuration", "[Received] ");
                                }

                                // Local domain settings are reloaded after AdInfos.xml whether or
                                // not that load succeeded.
                                parent.loadLocalDomainSettings();

                                // With more than one AD configuration entry, the domain filter on
                                // every client is cleared by running 'set domain' with no value
                                // through this method.
                                if (parent.ADList.Count > 1) {
                                    log("{0}[load config] Client solution: Reset empty domain filter to all the connected clients for multi domains", "[Received] ");
                                    // isLoggedIn is raised only for the nested call and then
                                    // restored. The nested command gets past the login gate
                                    // without leaving this connection logged in.
                                    bool wasLoggedIn = this.isLoggedIn;
                                    this.isLoggedIn = true;
                                    runCommand(new MyCommand("set domain"));
                                    this.isLoggedIn = wasLoggedIn;
                                }

                                // Each of the four recognized load commands closes the connection
                                // once it has finished.
                                keepConnection = false;
                            } else if (cmd.cmdArray.Length == 2 && cmd.cmdArray[1].Equals("user")) { // load user
                                NsWriteLine(cmd, "OK");
                                log("{0}[load user] Received load user request", "[Received] ");
                                // Users.xml is reloaded. OK is sent first, and the outcome goes
                                // only to the log.
                                if (parent.loadUserCreds("Users.xml")) {
                                    log("{0}[load user] credentials success", "[Received] ");
                                } else {
                                    log("{0}[load user] Failed to load user credentials", "[Received] ");
                                }
                                keepConnection = false;
                            } else if (cmd.cmdArray.Length == 2 && cmd.cmdArray[1].Equals("agentinfo")) { // load agentinfo
                                NsWriteLine(cmd, "OK");
                                // agentinfo requests are written to both the critical log and the
                                // ordinary log.
                                critical_log("{0}[load agentinfo] Received load agentinfo request", "[Received] ");
                                log("{0}[load agentinfo] Received load agentinfo request", "[Received] ");
                                // After SSOConfig.xml is reloaded, each connected event log
                                // monitor is sent 'set API_version2 <n>' with the reloaded
                                // ServerInfo.enableAPIV2.
                                parent.loadAgentInfo("SSOConfig.xml");

                                keepConnection = false;

                                try {
                                    foreach (KeyValuePair<string, EventLogMonitorConnection> pair in parent.ELMDict) {
                                        EventLogMonitorConnection elm = pair.Value;
                                        if (elm.tcpSSOClient.Connected) {
                                            string str2 = string.Format("set API_version2 {0}\n", ServerInfo.enableAPIV2);
                                            elm.runCommand(new MyCommand(str2), connection_no);
                                        }

                                    }
                                } catch (Exception e) {
                                    log("ELM: Exception occurred in set API version command. Details:{0}", e.Message);
                                }
                            } else if (cmd.cmdArray.Length == 2 && cmd.cmdArray[1].Equals("eventlogmonitors")) { // load eventlogmonitors
                                NsWriteLine(cmd, "OK");
                                log("{0}[load eventlogmonitors] Received load Event Log Monitors request", "[Received] ");

                                // The current priority order is copied into a four-slot array
                                // before the reload, so it can be compared with the new order
                                // afterwards. CopyTo throws if priorityArray has more than four
                                // entries.
                                SSOAgentContactsPriority[] oldPriorityArray = new SSOAgentContactsPriority[4];
                                parent.priorityArray.CopyTo(oldPriorityArray, 0);
                                // After EventLogMonitors.xml is loaded, the local monitors are
                                // loaded, the event log and exchange monitor dictionaries rebuilt,
                                // and the clientless connect thread launched, in that order.
                                if (parent.loadEventLogMonitors("EventLogMonitors.xml")) {
                                    log("{0}[load eventlogmonitors] Load configuration success", "[Received] ");
                                } else {
                                    log("{0}[load eventlogmonitors] Failed to load configuration", "[Received] ");
                                }

                                // loadLocalMonitors runs even if the XML load failed.
                                parent.loadLocalMonitors();

                                // build ELM dict and EM dict.
                                parent.buildELMAndEMDicts();

                                parent.launchClientlessSettingsConnectThread();

                                // More than two event log monitors trigger the same filter reset
                                // as load config, using the same temporary login.
                                if (parent.ELMList.Count > 2)
                                {
                                    log("{0}[load eventlogmonitors] Clientless solution: Reset empty domain filter to all the connected clients for multi domains", "[Received] ");
                                    bool wasLoggedIn = this.isLoggedIn;
                                    this.isLoggedIn = true;
                                    runCommand(new MyCommand("set domain"));
                                    this.isLoggedIn = wasLoggedIn;
                                }

                                // check if we need to send 'set keepalive' command to client solutions
                                NotifySSOEMIntervalChange();

                                // The connection is marked to close here. The priority comparison
                                // that follows only logs and closes client connections; it does
                                // not touch this one.
                                keepConnection = false;                                                              
                                
                                SSOAgentContactsPriority[] priorityArrayNew = parent.priorityArray;
                                bool hadELM = false;
                                bool hadSSOClient = false;
                                bool hadEM = false;

                                bool hasELM = false;
                                bool hasSSOClient = false;
                                bool hasEM = false;
                                // Both order strings start as null, and += on a null string treats
                                // it as empty. They end up as space-separated names such as 'A B C
                                // D '.
                                string oldOrder = null;
                                string newOrder = null;
                                
                                // Each pass records which contact types appear anywhere in the old
                                // and new order. Only presence counts, not position.
                                foreach (types_namespace.SSOAgentContactsPriority p in oldPriorityArray) {
                                    oldOrder += p;
                                    oldOrder += " ";
                                    if (p == SSOAgentContactsPriority.EVENT_LOG_MONITOR) {
                                        hadELM = true;
                                    }
                                    if (p == SSOAgentContactsPriority.SSOCLIENT) {
                                        hadSSOClient = true;
                                    }
                                    if (p == SSOAgentContactsPriority.EXCHANGE_MONITOR) {
                                        hadEM = true;
                                    }
                                }

                                foreach (types_namespace.SSOAgentContactsPriority p in priorityArrayNew) {
                                    newOrder += p;
                                    newOrder += " ";
                                    if (p == SSOAgentContactsPriority.EVENT_LOG_MONITOR) {
                                        hasELM = true;
                                    }
                                    if (p == SSOAgentContactsPriority.SSOCLIENT) {
                                        hasSSOClient = true;
                                    }
                                    if (p == SSOAgentContactsPriority.EXCHANGE_MONITOR) {
                                        hasEM = true;
                                    }
                                }

                                // One log line records both the old and the new order.
                                log("{0}[load eventlogmonitors] Switch from '{1}' to '{2}' via GUI.",
                                            "[Received] ", oldOrder, newOrder);

                                // Connections are closed only for a type that was present before
                                // and is now absent. For example, an old order with the event log
                                // monitor and a new one without it closes all event log monitor
                                // connections. A newly added type opens nothing here.
                                if (hadELM && !hasELM) {
                                    log("{0}[load eventlogmonitors] Reset all ELM connection due to GUI setting change.", "[Received] ");
                                    parent.CloseAllELMConnections();                                    
                                }

                                if (hadSSOClient && !hasSSOClient)
                                {
                                    log("{0}[load eventlogmonitors] Close all ssoclient connection due to GUI setting change.", "[Received] ");
                                    parent.CloseAllSSOClientConnections();
                                }
                                if (hadEM && !hasEM)
                                {
                                    log("Close all exchange monitor connection.");
                                    parent.CloseAllExchMonConnections();
                                }
                            } else { // command not recognized
                                NsWriteLine(cmd, "ERROR");
                            }

                        } // reset 
                        else if (cmd.cmdArray[0].Equals("reset"))
                        {
                            // reset forwards the received command unchanged to every connected
                            // event log monitor and exchange monitor, and closes and removes
                            // entries whose socket is no longer connected. SSO client connections
                            // are not contacted, and no reply is written.
                            lock (parent.ELMDict)
                            {
                                List<string> closeIpList = new List<string>();
                                foreach (KeyValuePair<string, EventLogMonitorConnection> pair in parent.ELMDict)
                                {
                                    if (pair.Value.tcpSSOClient.Connected)
                                    {
                                        int ret = pair.Value.runCommand(cmd, connection_no);
                                        if (ret != (int)MyCommandResponse.MyCommandOk)
                                        {
                                            log("Failed to execute command '{0}' to event log monitor {1}", cmd.originalCommand, pair.Value.IP);
                                        }
                                        else
                                        {
                                            log("Send reset command to '{0}' successfully.", pair.Value.IP);
                                        }
                                    }
                                    else
                                    {
                                        closeIpList.Add(pair.Key);
                                    }
                                }
                                foreach (string s in closeIpList)
                                {
                                    parent.ELMDict[s].CloseConnection();
                                    parent.ELMDict.Remove(s);
                                }
                            }

                            lock (parent.EMDict)
                            {
                                List<string> closeIpList = new List<string>();
                                foreach (KeyValuePair<string, ExchangeMonitorConnection> pair in parent.EMDict)
                                {
                                    if (pair.Value.tcpSSOClient.Connected)
                                    {
                                        int ret = pair.Value.runCommand(cmd, connection_no);
                                        if (ret != (int)MyCommandResponse.MyCommandOk)
                                        {
                                            log("Failed to execute command '{0}' to event log monitor {1}", cmd.originalCommand, pair.Value.IP);
                                        }
                                        else
                                        {
                                            log("Send reset command to '{0}' successfully.", pair.Value.IP);
                                        }
                                    }
                                    else
                                    {
                                        closeIpList.Add(pair.Key);
                                    }
                                }
                                foreach (string s in closeIpList)
                                {
                                    parent.EMDict[s].CloseConnection();
                                    parent.EMDict.Remove(s);
                                }
                            }
                        } //log off
                        else if (cmd.cmdArray.Length == 3 && cmd.cmdArray[0].Equals("log") && cmd.cmdArray[1].Equals("off"))
                        {
                            // 'log off <ip>' first builds a ServerInfo for the address with a
                            // built 'get user <ip>' command and passes it to generateEventMessage
                            // on parent.
                            ServerInfo si = new ServerInfo(cmd.cmdArray[2], new MyCommand("get user " + cmd.cmdArray[2]));
                            this.parent.generateEventMessage(si);

                            bool sent = false;
                            // Then 'log off <ip>' is sent to every exchange monitor whose socket
                            // is connected. Null entries are skipped, and EMDict is read without
                            // taking its lock.
                            foreach (KeyValuePair<string, ExchangeMonitorConnection> pair in parent.EMDict)
                            {
                                ExchangeMonitorConnection emconn = pair.Value;

                                if (null != emconn)
                                {
                                    // This reads the Connected flag of the underlying Socket
                                    // through tcpSSOClient.Client, where other branches read
                                    // tcpSSOClient.Connected.
                                    if (emconn.tcpSSOClient.Client.Connected)
                                    {
                                        sent = true;
                                        emconn.runCommand(new MyCommand("log off " + cmd.cmdArray[2]), connection_no);
                                    }
                                }
                            }
                            // sent becomes true on the first connected monitor, whatever
                            // runCommand returns. The error line is written only when no monitor
                            // was connected.
                            if (!sent)
                            {
                                NsWriteLine(cmd, "currently cannot find any SSO EM to respond the command.");
                            }
                        } else { // command not recognized
                            // Any first token not matched above, such as 'add' alone or an unknown
                            // word, ends here with ERROR.
                            NsWriteLine(cmd, "ERROR");
                        }
                    } // end if !isLogged...
                }
                // keepConnection is still true unless quit or one of the four recognized load
                // commands cleared it.
                return keepConnection;
            }
        }
        
    }
}
