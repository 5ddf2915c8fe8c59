/*
 * Keeps an in-memory list of logged-on sessions on one shared instance and checks credentials
 * against the users held by the shared UserManager. Logon appends a session and makes it current.
 * m_iCurSession indexes into m_oSessions, or is -1 when no session is current. LogOff and
 * LogOffCurrentUser adjust that index as entries are removed, and getSession returns either the
 * current session or one by position.
 */
using System;
using System.Collections.Generic;

namespace BLL
{
    public class Authentication
    {
        private static UserManager m_oUserManager = UserManager.getInstance();
        private static Authentication m_Instance = new Authentication();
        private List<Session> m_oSessions = new List<Session>();
        /// <summary>
        /// Index of the current session in m_oSessions, or -1 for none; every removal from the list
        /// must adjust it.
        /// </summary>
        private int m_iCurSession = -1;

        public static Authentication getInstance()
        {
            return m_Instance;
        }

        public void Logon(string szUser, string szPassword)
        {
            Model.User oUser = m_oUserManager.FindUser(szUser);
            // Spaces around both passwords are ignored before comparing, and a missing user and a
            // wrong password give the same message.
            if (null == oUser || oUser.Password.Trim() != szPassword.Trim())
            {
                Utils.Log.log("BLL throw an exception when user logon. Reason: The user does not exist or the password is wrong.");
                throw new Exception("Invalid user or password!");
            }

            if (IsLogOn(szUser))
            {
                Utils.Log.log("BLL throw an exception when user logon. Reason: The user has already logged on.");
                throw new Exception("The User is already logon!");
            }

            m_oSessions.Add(new Session(oUser));
            // The newest session becomes current; with two sessions already open it becomes index
            // 2.
            m_iCurSession = m_oSessions.Count - 1;
        }

        public void LogOff(string szUser)
        {
            foreach (Session oSession in m_oSessions)
            {
                if (oSession.IsSameUser(szUser))
                {
                    int iIdx = m_oSessions.IndexOf(oSession);
                    // Removing an earlier entry shifts later ones down by one, so a current index
                    // of 3 becomes 2 when index 1 is removed; removing the current one clears it.
                    if (m_iCurSession == iIdx)
                        m_iCurSession = -1;
                    else if (m_iCurSession > iIdx)
                        m_iCurSession--;

                    m_oSessions.Remove(oSession);
                    // The loop has to stop here because the list was just changed, and continuing
                    // a foreach over a modified List throws.
                    break;
                }
            }
        }

        public void LogOffCurrentUser()
        {
            if (m_oSessions.Count > 0 && m_iCurSession >= 0)
            {
                m_oSessions.RemoveAt(m_iCurSession);
                m_iCurSession = -1;
            }
        }

        public bool IsLogOn(string szUserName)
        {
            foreach (Session oSession in m_oSessions)
            {
                if (oSession.IsSameUser(szUserName))
                {
                    return true;
                }
            }

            return false;
        }

        public Session getSession()
        {
            return getSession(-1);
        }

        public Session getSession(int iSessionIdx)
        {
            // Any negative index means the current session; null comes back when there is none or
            // the index is past the end.
            if (iSessionIdx < 0)
            {
                if (m_iCurSession < 0)
                {
                    return null;
                }
                else
                {
                    return m_oSessions[m_iCurSession];
                }
            }

            if (iSessionIdx > m_oSessions.Count - 1)
            {
                return null;
            }

            return m_oSessions[iSessionIdx];
        }
    }
}
