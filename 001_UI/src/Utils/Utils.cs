/*
 * Static helpers shared by the program: finding a writable log folder, reading an integer from an
 * INI file through the Win32 profile API, checking IP, port and dotted domain-name text, probing
 * whether a TCP port accepts a connection within a time limit, looking up a user's principal name
 * in Active Directory over LDAP, and converting between dotted domain names and DC=
 * distinguished-name form. The LDAP lookup ties several of these together. It uses IsValidIP to
 * bracket IPv6 hosts, reads the authentication type from the INI file, and escapes the queried
 * name before it enters the search filter. The network, LDAP and domain-conversion methods catch
 * their own exceptions and report failure through a return value or the log.
 */
using Microsoft.Win32;
using System;
using System.DirectoryServices;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Utils
{
    #region public methods

    public class Utils
    {
        /// <summary>
        /// GetPrivateProfileInt returns defaultValue when the section or key is absent from the
        /// file.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern int GetPrivateProfileInt(string section, string key,
            int defaultValue, string fileName);

        /// <summary>
        /// Returns -1 when the file does not exist, whatever defaultValue is. The existence check
        /// resolves the relative name against the current directory, and the path handed to the
        /// profile API is built from that same directory, so both refer to one file.
        /// </summary>
        private static int getIniIntKeyValue(string fileName, string section, string key, int defaultValue)
        {
            if (System.IO.File.Exists(fileName))
            {
                string curDir = Environment.CurrentDirectory;
                string finalPath = curDir + "\\" + fileName;
                return GetPrivateProfileInt(section, key, defaultValue, finalPath);
            }
            return -1;
        }

        /// <summary>
        /// Falls back to %TEMP% when the executable's folder cannot be written; an exception thrown
        /// during the probe leaves the executable's folder as the result.
        /// </summary>
        public static string getLogRootPath()
        {
            string path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            try
            {
                if (!isWithWritePermission(path))
                {
                    path = Environment.ExpandEnvironmentVariables("%TEMP%");
                }
            }
            catch (Exception)
            {
            }

            return path;
        }

        /// <summary>
        /// Decides by trying: it deletes any leftover probe file, writes one line to a fresh one,
        /// and reports true only if that file then exists and can be deleted again. Any I/O or
        /// permission exception yields false.
        /// </summary>
        public static bool isWithWritePermission(string folder)
        {
            bool canWrite = false;
            string probeFile = folder + "\\__tempxxfile";
            try
            {
                if (File.Exists(probeFile))
                {
                    File.Delete(probeFile);
                }

                using(StreamWriter sw = new StreamWriter(probeFile, true))
                {
                    sw.WriteLine("a");
                }

                if (File.Exists(probeFile))
                {
                    File.Delete(probeFile);
                    canWrite = true;
                }
            }
            catch (Exception) { }

            return canWrite;
        }

        /// <summary>
        /// the return value:
        /// 0:invalid IP
        /// 1:ipv4
        /// 2:ipv6;
        /// </summary>
        /// <param name="szIP"></param>
        /// <returns></returns>
        public static int IsValidIP(string szIP, bool isEM)
        {
            IPAddress ipAddressObj;
            // When isEM is true an IPv6 address is reported as IP_ADDRESS_NONE, so only IPv4
            // passes. Text that does not parse as an address, and any other address family, also
            // gives IP_ADDRESS_NONE.
            if (IPAddress.TryParse(szIP, out ipAddressObj))
            {
                switch (ipAddressObj.AddressFamily)
                {
                    case AddressFamily.InterNetwork:
                        return Constants.IP_ADDRESS_V4;
                    case AddressFamily.InterNetworkV6:
                        if (isEM)
                        {
                            return Constants.IP_ADDRESS_NONE;
                        }
                        return Constants.IP_ADDRESS_V6;
                    default:
                        return Constants.IP_ADDRESS_NONE;
                }
            }
            return Constants.IP_ADDRESS_NONE;
        }

        public static bool IsValidPort(string szPort)
        {
            // The pattern also matches an empty string; that case fails in Convert.ToInt32 and
            // returns false, as does a digit run too long for an int. Leading zeros are accepted,
            // so "0080" passes as 80, and 0 itself is in range.
            bool bRet = Regex.IsMatch(szPort, "^[0-9]*$");
            if (bRet)
            {
                int svrPort = -1;
                try
                {
                    svrPort = Convert.ToInt32(szPort);
                }
                catch (Exception)
                {
                    return false;
                }
                if (0 > svrPort || 65535 < svrPort)
                {
                    return false;
                }
                return bRet;
            }
            return bRet;
        }

        public static bool IsValidDomainName(String domainName)
        {
            // True only when the name contains a dot and no label between dots is empty:
            // "corp.example" passes, while "localhost", ".example" and "corp..example" fail. The
            // characters inside labels are not checked.
            int index = domainName.IndexOf(".");
            bool hasEmptyLabel = false;
            string[] arySubDomains = domainName.Split(new char[] { '.' });
            if (index != -1)
            {
                for (int i = 0; i < arySubDomains.Length; i++)
                {
                    if (string.IsNullOrEmpty(arySubDomains[i]))
                    {
                        hasEmptyLabel = true;
                        break;
                    }
                }
            }
            return ((index != -1) && (!hasEmptyLabel));
        }

        /// <summary>
        /// Returns Unknown and leaves ipAddressObj null when server is not an IP literal; host
        /// names are not resolved here.
        /// </summary>
        public static AddressFamily getAddressFamily(string server, out IPAddress ipAddressObj)
        {
            AddressFamily addressFamily = AddressFamily.Unknown;
            if (IPAddress.TryParse(server, out ipAddressObj))
            {
                addressFamily = ipAddressObj.AddressFamily;
            }
            return addressFamily;
        }

        /// <summary>
        /// Returns true only when the connection completes within the limit. On failure errormsg
        /// gets a short reason, while on success it stays empty; elapsed_milli_second is measured
        /// from just before the connect attempt.
        /// </summary>
        public static bool testTCPPortWithTimeout(string server, int port, int milliseconds,
                out int elapsed_milli_second, out string errormsg)
        {
            bool bValid = false;
            string errmsg = "";
            errormsg = "";
            elapsed_milli_second = 0;
            try
            {
                IPAddress ipAddressObj;
                AddressFamily addressFamily = getAddressFamily(server, out ipAddressObj);
                // Needs an IP literal: with Unknown from getAddressFamily the TcpClient
                // constructor throws, and the outer catch reports the exception message.
                TcpClient tcpclnt = new TcpClient(addressFamily);
                //timeout = 0 mean infinite timeout, no timeout
                //timeout < 0 will cause ArgumentOutOfRangeException
                int timeout = (milliseconds <= 0) ? 100 : milliseconds;
                // Worked example: milliseconds 500 waits up to 500 ms for the connect and sets
                // both socket timeouts to 490; milliseconds of 0 or below uses 100 and 90.
                tcpclnt.SendTimeout = timeout - 10;
                tcpclnt.ReceiveTimeout = timeout - 10;
                // Linger enabled with 1 second bounds how long Close may block on unsent data.
                tcpclnt.LingerState = new System.Net.Sockets.LingerOption(true, 1);

                DateTime beforeTime = DateTime.Now;

                IAsyncResult result = null;
                try
                {
                    result = tcpclnt.BeginConnect(ipAddressObj, port, null, tcpclnt);
                    // WaitOne returning true means the attempt finished, not that it succeeded, so
                    // Connected picks between the two messages; false means the limit passed
                    // first.
                    if (result.AsyncWaitHandle.WaitOne(timeout, false))
                    {
                        if (tcpclnt.Connected)
                        {
                            bValid = true;
                            errmsg = "Connected:" + tcpclnt.Client.LocalEndPoint.ToString();
                        }
                        else
                        {
                            bValid = false;
                            errmsg = "Not connected (No Timeout):" + tcpclnt.Client.LocalEndPoint.ToString();
                        }
                    }
                    else
                    {
                        errmsg = "Not connected";
                    }
                }
                catch (Exception exCommon)
                {
                    errmsg = exCommon.Message;
                    // Matches the system's English message text for a refused connection and
                    // shortens it; messages in other languages are kept in full.
                    if (errmsg.Contains("No connection could be made because the target machine actively refused it"))
                    {
                        errmsg = "actively refused";
                    }
                }
                finally
                {
                    DateTime afterTime = DateTime.Now;
                    // DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds; for
                    // example 2,500,000 ticks is 250 ms.
                    elapsed_milli_second = (int)((afterTime.Ticks - beforeTime.Ticks) / 10000);
                    try
                    {
                        // EndConnect completes the asynchronous call only when a connection was
                        // made; its exceptions are ignored, and the client is closed either way.
                        if (tcpclnt.Connected)
                        {
                            tcpclnt.EndConnect(result);
                        }
                    }
                    catch (Exception)
                    {

                    }
                    if (tcpclnt.Connected)
                    {
                        System.Net.Sockets.NetworkStream ns = tcpclnt.GetStream();
                        if (ns != null)
                        {
                            ns.Close();
                        }
                    }
                    tcpclnt.Close();
                }
              }
            catch (Exception ex)
            {
                errmsg = string.Format("testTCPPortWithTimeout exception occurred, exp={0}", ex.Message);
            }
            // errmsg also holds the local endpoint text on success, but it is copied out only on
            // failure.
            if (!bValid)
            {
                errormsg = errmsg;
            }
            return bValid;
        }

        /// <summary>
        /// Replaces characters that carry meaning in an LDAP search filter with a backslash and two
        /// hex digits, so "a*b" becomes "a\2ab" and the queried name cannot change the structure of
        /// the filter built in getUserUPNWithLdapCredentials. Null is returned as is.
        /// </summary>
        private static string escapeLdapFilterValue(string value)
        {
            if (value == null)
            {
                return value;
            }
            StringBuilder sb = new StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(ch); break;
                }
            }
            return sb.ToString();
        }

        //get userprincipal name for local domain user, or part trustworthy domain
        public static bool getUserUPNWithLdapCredentials(string host, int port, string user,
                                 string pwd, string DN_withDCFormat, string userToQuery, out string UPN)
        {
            // Returns true with UPN set to the first match's userPrincipalName, or to its
            // sAMAccountName when that attribute is absent. It returns false with UPN empty when
            // no entry matches, when neither attribute is present, or when the bind or search
            // throws.
            bool bValid = false;
            UPN = "";
            DirectoryEntry entry = null;
            DirectorySearcher mySearcher = null;
            SearchResultCollection results = null;
            try
            {
                string url;
                // IPv6 literals are bracketed inside the LDAP URL so their colons are not read as
                // the port separator; passing false keeps IPv6 hosts accepted here.
                if (IsValidIP(host, false) == Constants.IP_ADDRESS_V6)
                {
                    url = "LDAP://[" + host + "]:" + port.ToString() + "/" + DN_withDCFormat;
                }
                else
                {
                    url = "LDAP://" + host + ":" + port.ToString() + "/" + DN_withDCFormat;
                }
                // Only an explicit 0 in the INI file selects unauthenticated binding; a missing
                // file, a missing key (both giving -1) or any other value uses Secure.
                int authType = getIniIntKeyValue("SSOGUITool.ini", "Config", "AuthenticationType", -1);
                if (authType == 0)
                {
                    entry = new DirectoryEntry(url, user, pwd, AuthenticationTypes.None);
                    Log.log("Get UNP authentication type is none.");
                }
                else //secure
                {
                    entry = new DirectoryEntry(url, user, pwd, AuthenticationTypes.Secure);
                }
                mySearcher = new DirectorySearcher(entry);
                mySearcher.SearchScope = System.DirectoryServices.SearchScope.Subtree;
                // Matches a person-category user whose CN or sAMAccountName equals the escaped
                // name; when several entries match, only the first result is used.
                mySearcher.Filter = string.Format("(&(objectCategory=person)(objectClass=user)(|(CN={0})(sAMAccountName={0})))", escapeLdapFilterValue(userToQuery));
                string strUserPrincipalNameAttr = "userPrincipalName";
                string strUserNameAttr = "sAMAccountName";
                mySearcher.PropertiesToLoad.Add(strUserPrincipalNameAttr);
                mySearcher.PropertiesToLoad.Add(strUserNameAttr);

                results = mySearcher.FindAll();

                if ((results == null) || (results.Count <= 0))
                {
                    Log.log("This user {0} does not exist", userToQuery);
                }
                else
                {
                    SearchResult result = results[0];
                    if (result.Properties[strUserPrincipalNameAttr].Count > 0)
                    {
                        bValid = true;
                        UPN = result.Properties[strUserPrincipalNameAttr][0].ToString();
                    }
                    else
                    {
                        if (result.Properties[strUserNameAttr].Count > 0)
                        {
                            bValid = true;
                            string accountName = result.Properties[strUserNameAttr][0].ToString();
                            UPN = accountName;
                            Log.log("No UPN for user {0}, return its account name:{1}", userToQuery, accountName);
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                Log.log("Exception occurred when get LDAP UPN, msg={0}, stack trace is {1}", ex.Message, ex.StackTrace);              
            }

            //relase COM handles
            if (results != null)
            {
                // The release steps sit after the catch, so they run whether the search succeeded
                // or threw, freeing results, searcher and entry in reverse order of creation.
                results.Dispose();
            }
            if (mySearcher != null)
            {
                mySearcher.Dispose();
            }
            if (entry != null)
            {
                entry.Dispose();
            }

            return bValid;
        }

        /// <summary>
        /// Keeps only DC components, in order and with a case-insensitive key, and joins their
        /// trimmed values with dots: "CN=Users,DC=corp,DC=example" gives "corp.example". A null
        /// input is caught and logged, and gives an empty string.
        /// </summary>
        public static string convertDomainFormatFromDCToAD(string DCDomain)
        {
            string adDomain = "";
            try{
                string[] components = DCDomain.Split(new char[] { ',' });
                foreach (string component in components)
                {
                    string[] keyAndValue = component.Split(new char[] { '=' });
                    if ((keyAndValue.Length > 1) && (keyAndValue[0].Trim().ToUpper() == "DC"))
                    {
                        if (adDomain.Length > 0)
                        {
                            adDomain += ".";
                        }
                        adDomain += keyAndValue[1].Trim();
                    }
                }
            }catch(Exception ex)
            {
                Log.log("Exception occurred in ConvertDomainFromDCFormatToADFormat, exp={0}", ex.Message);
            }
            return adDomain;
        }

        /// <summary>
        /// Reverses convertDomainFormatFromDCToAD: "corp.example" gives "DC=corp,DC=example", a
        /// name without a dot gives one trimmed DC component, and blank input gives an empty
        /// string.
        /// </summary>
        public static string convertDomainFormatFromADToDC(string ADDomain)
        {
            if (ADDomain.Trim().Length == 0) return "";
            if (ADDomain.IndexOf(".") == -1) return ("DC=" + ADDomain.Trim());
            string DCDomain = "";
            try
            {
                string[] labels = ADDomain.Split(new char[] { '.' });
                foreach (string label in labels)
                {
                    if (DCDomain.Length > 0)
                    {
                        DCDomain += ",";
                    }
                    DCDomain += "DC=" + label.Trim();
                }
            }catch(Exception ex)
            {
                Log.log("Exception occurred in convertDomainFormatFromADToDC, exp={0}", ex.Message);
            }
            return DCDomain;

        }
        /// <summary>
        /// Returns the index of the first element that contains strSearch anywhere, or -1 if none
        /// does; for {"a=1", "b=2"} and "b=" it returns 1. An empty strSearch matches element 0 of
        /// any non-empty array.
        /// </summary>
        public static int parseStrInArray(string[] strArray, string strSearch)
        {
            int i;
            for (i = 0; i < strArray.Length; i++)
            {
                if (strArray[i].IndexOf(strSearch) >= 0)
                {
                    return i;
                }
            }

            return -1;
        }
    }

    #endregion
}
