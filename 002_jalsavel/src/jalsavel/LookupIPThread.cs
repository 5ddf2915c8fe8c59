/*
 * Runs one Active Directory lookup of an IP on its own thread. beginThread keeps the lookup in
 * lookupIPThreadList for as long as it runs. lookup tests port 445 (reusing a result the command
 * already carries), lists the PC's logged-on users through NetWkstaUserEnum, and asks
 * GetUserGroups for the groups of each user of a configured domain. It then stores the users and
 * answers the asker. isRunning is checked between steps so a stop request ends the lookup early,
 * and where records the current step for the log.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using structs_namespace;

namespace jalsavel
{
    public partial class JALSAVEL : ServiceBase
    {
        /// <summary>
        /// Active Directory lookup of one IP: port 445 of the PC, its logged-on users
        /// (NetWkstaUserEnum) and their groups from the directory of their domain. It answers the
        /// asker as the "AD" source and keeps itself in lookupIPThreadList while it runs.
        /// </summary>
        public class LookupIPThread
        {
            /// <summary>
            /// The layout must match the Win32 WKSTA_USER_INFO_1 record: four Unicode string
            /// pointers in this order. The marshaller reads each field's text through its pointer.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            private struct WKSTA_USER_INFO_1
            {
                public string wkui1_username;
                public string wkui1_logon_domain;
                public string wkui1_oth_domains;
                public string wkui1_logon_server;
            }

            /// <summary>
            /// As the preferred buffer length, this asks NetWkstaUserEnum to allocate as much as it
            /// needs, so every entry comes back in one call.
            /// </summary>
            private const uint MAX_PREFERRED_LENGTH = 0xFFFFFFFF;
            /// <summary>
            /// Wait of the first port test; the retry waits three times as long (3000 ms).
            /// </summary>
            private const int PORT_TEST_TIMEOUT_MILLI_SECONDS = 1000;

            private JALSAVEL parent;
            private GetUserCommandParams gucp;
            /// <summary>
            /// Cleared from outside to stop the lookup, and checked between steps and between
            /// users.
            /// </summary>
            public volatile bool isRunning = true;
            public Thread myThread;
            /// <summary>
            /// Where the lookup is, for the log when the service stops.
            /// </summary>
            public string where = "";
            /// <summary>
            /// True when the lookup answered a user.
            /// </summary>
            public bool found = false;

            public LookupIPThread(JALSAVEL parent, GetUserCommandParams gucp)
            {
                this.parent = parent;
                this.gucp = gucp;
            }

            public void beginThread()
            {
                // The lookup registers itself before any work. The finally block removes it even
                // when lookup throws, so the list holds only lookups that are still running.
                lock (parent.lookupIPThreadList)
                {
                    parent.lookupIPThreadList.Add(this);
                }
                try
                {
                    lookup();
                }
                catch (Exception e)
                {
                    // The exception is logged together with the step it happened in, and it is not
                    // rethrown, so the thread simply ends.
                    log("{0}Exception occurred in AD lookup of {1} at {2}, exp={3}", "[Get User Command] ", gucp.server, where, getExceptionMessage(e));
                }
                finally
                {
                    where = "done";
                    lock (parent.lookupIPThreadList)
                    {
                        parent.lookupIPThreadList.Remove(this);
                    }
                }
            }

            private void lookup()
            {
                string IP = gucp.server;
                MyCommand cmd = gucp.cmd;
                // Without a command from the asker, a local "get user" command is made, and it
                // carries the port result and goes into ServerInfo.
                if (cmd == null)
                {
                    cmd = new MyCommand("get user " + IP);
                }

                where = "port 445 test";
                // The port is tested only when the command does not already carry a result. The
                // result is written back to the command so later readers of it skip the test.
                if (!cmd.isPort445TestedFromExternal)
                {
                    TestPortInfo tpi = new TestPortInfo();
                    tpi.server = IP;
                    tpi.port = (int)types_namespace.Ports.Port_445;
                    tpi.timeout_mille_seconds = PORT_TEST_TIMEOUT_MILLI_SECONDS;
                    tpi.bResult_Timeout = parent.testTCPPortWithTimeout(tpi.server, tpi.port, tpi.timeout_mille_seconds);
                    // Example: the 1000 ms test fails, so a 3000 ms test follows, and the port
                    // counts as open if either test succeeded. While stopping, the retry is
                    // skipped.
                    if (!tpi.bResult_Timeout && isRunning)
                    {
                        // once more with a longer wait, for a slow PC
                        tpi.bResult_IncreasedTimeout = parent.testTCPPortWithTimeout(tpi.server, tpi.port, tpi.timeout_mille_seconds * 3);
                    }
                    cmd.isPort445TestedFromExternal = true;
                    cmd.isPort445Open = tpi.bResult_Timeout || tpi.bResult_IncreasedTimeout;
                }
                // A closed port ends the lookup with no answer at all.
                if (!cmd.isPort445Open)
                {
                    log("{0}AD: port 445 of {1} is not open, no user", "[Get User Command] ", IP);
                    return;
                }
                if (!isRunning)
                {
                    return;
                }

                where = "NetWkstaUserEnum";
                // getLogonUsers gives an empty list, not null, when the enumeration fails, so the
                // loop below just does nothing.
                List<UserInfo> logonUsers = getLogonUsers(IP);

                ServerInfo si = new ServerInfo(IP, cmd);
                foreach (UserInfo ui in logonUsers)
                {
                    if (!isRunning)
                    {
                        return;
                    }
                    // Users that localhostInfo.isWrongParsedAsLocal flags for this IP and logon
                    // domain are skipped.
                    if (parent.localhostInfo != null && parent.localhostInfo.isWrongParsedAsLocal(IP, ui.logon_domain))
                    {
                        log("{0}AD: {1}\\{2} at {3} is this agent's local logon, skipped", "[Get User Command] ", ui.logon_domain, ui.username, IP);
                        continue;
                    }
                    // A user that findMatch matches to one already kept is skipped, so each user's
                    // directory is read only once.
                    if (si.users.FindIndex(ui.findMatch) >= 0)
                    {
                        continue;
                    }
                    where = "LDAP groups of " + ui.username;
                    List<string> groups = getGroupsFromDirectory(ui);
                    // Null means the domain is not configured, the user is not in the directory,
                    // or every directory failed. Such a user is left out of the answer.
                    if (groups == null)
                    {
                        continue;
                    }
                    ui.groups = groups;
                    si.users.Add(ui);
                }

                // Nothing is stored or answered when no user remained or the lookup is stopping.
                if (si.users.Count == 0 || !isRunning)
                {
                    log("{0}AD: no user of a configured domain at {1}", "[Get User Command] ", IP);
                    return;
                }

                where = "answer";
                // The status is recorded with port 445 as the source, using the first element of
                // formatUsersAndGroups(si).
                parent.StatusCollect((int)types_namespace.Ports.Port_445, IP, true, parent.formatUsersAndGroups(si)[0]);
                // The second argument is true only when an asker connection exists.
                parent.AddOrReplaceServers(si, gucp.conThread != null);
                // The answer is sent only while the asker's connection thread is still running,
                // but the cache was updated either way.
                if (gucp.conThread != null && gucp.conThread.isRunning)
                {
                    gucp.conThread.sendUserAnswer(gucp.cmd, si);
                }
                found = true;
            }

            /// <summary>
            /// The users logged on to the PC (level 1: user name, logon domain, other domains,
            /// logon server).
            /// </summary>
            private List<UserInfo> getLogonUsers(string IP)
            {
                List<UserInfo> users = new List<UserInfo>();
                IntPtr bufptr = IntPtr.Zero;
                uint entriesread = 0;
                uint totalentries = 0;
                try
                {
                    // "\\\\" + IP forms the \\IP server name the API expects. On success the API
                    // allocates bufptr, and the finally block frees it with NetApiBufferFree even
                    // when reading the entries throws.
                    uint ret = NetWkstaUserEnum("\\\\" + IP, 1, out bufptr, MAX_PREFERRED_LENGTH, out entriesread, out totalentries, IntPtr.Zero);
                    if (ret != 0)
                    {
                        log("{0}AD: NetWkstaUserEnum of {1} failed, error={2}", "[Get User Command] ", IP, ret);
                        return users;
                    }
                    int size = Marshal.SizeOf(typeof(WKSTA_USER_INFO_1));
                    // The entries lie back to back in the buffer. On 64-bit, with four pointers of
                    // 8 bytes, size is 32, so entry 2 starts at bufptr + 64.
                    for (int i = 0; i < entriesread; i++)
                    {
                        // ToInt64 keeps the address arithmetic right in both 32-bit and 64-bit
                        // processes.
                        WKSTA_USER_INFO_1 info = (WKSTA_USER_INFO_1)Marshal.PtrToStructure(new IntPtr(bufptr.ToInt64() + i * size), typeof(WKSTA_USER_INFO_1));
                        UserInfo ui = new UserInfo();
                        ui.username = info.wkui1_username;
                        ui.logon_domain = info.wkui1_logon_domain;
                        ui.oth_domains = info.wkui1_oth_domains;
                        ui.logon_server = info.wkui1_logon_server;
                        ui.servername = IP;
                        log("{0}AD: {1} logged on at {2}: {3}\\{4}", "[Get User Command] ", i + 1, IP, ui.logon_domain, ui.username);
                        users.Add(ui);
                    }
                }
                finally
                {
                    if (bufptr != IntPtr.Zero)
                    {
                        NetApiBufferFree(bufptr);
                    }
                }
                return users;
            }

            /// <summary>
            /// The user's groups from the first directory of its domain that answers; null when
            /// no configured domain holds the user.
            /// </summary>
            internal List<string> getGroupsFromDirectory(UserInfo ui)
            {
                List<ADInfo> domainADs;
                // The matching entries are copied under the lock so the directory reads below run
                // without ADList locked. The probe key carries only the user's logon domain.
                lock (parent.ADList)
                {
                    ADInfo key = new ADInfo();
                    key.NetbiosDomain = ui.logon_domain;
                    domainADs = parent.ADList.FindAll(key.findMatchByNetbiosDomain);
                }
                if (domainADs.Count == 0)
                {
                    log("{0}AD: domain {1} of {2} is not configured", "[Get User Command] ", ui.logon_domain, ui.username);
                    return null;
                }
                // Directories are tried in list order. The first one that does not throw decides
                // the result, and a null there (user not found) ends the search without trying the
                // next directory.
                foreach (ADInfo ad in domainADs)
                {
                    if (!isRunning)
                    {
                        break;
                    }
                    try
                    {
                        GetUserGroups gug = new GetUserGroups(ad, parent.m_groupNest, parent.m_groupRule);
                        return gug.getGroups(ui.username);
                    }
                    catch (Exception e)
                    {
                        // A failed directory is logged, and the next directory of the domain is
                        // tried.
                        log("{0}AD: directory {1}:{2} of {3} failed, exp={4}", "[Get User Command] ", ad.IP, ad.port, ad.DomainName, getExceptionMessage(e));
                    }
                }
                // Reached when every directory threw, or when the lookup stopped before one
                // answered.
                return null;
            }
        }
    }
}
