/*
 * Holds the user list in memory behind one shared instance and writes the whole list back through
 * the user data layer after every change. Add, Update, ChangePassword, Delete and clear each
 * modify m_oUsersList and then pass the full list to Flush, while Load replaces the list with what
 * the data layer returns. Add reloads from storage before it assigns a UID, so new IDs follow on
 * from the highest stored one. Lookups are linear scans, either by UID or by case-insensitive,
 * trimmed name.
 */
using System;
using System.Collections.Generic;

namespace BLL
{
    public class UserManager
    {
        public static UserManager getInstance()
        {
            return m_soUserManager;
        }

        /// <summary>
        /// Created when the type initializes; the constructor is private, so getInstance is the
        /// only way to reach it.
        /// </summary>
        private static UserManager m_soUserManager = new UserManager();
        private IList<Model.User> m_oUsersList = new List<Model.User>();
        private DAL.IUserDAL m_iUserDal = new XmlDAL.UserDAL();
        /// <summary>
        /// Set only by reloadAndSetNextUid, just before Add uses it.
        /// </summary>
        private int m_iNextUid;

        private UserManager()
        {
        }

        #region Indexer

        public int UsersCount { get { return m_oUsersList.Count; } }
        public Model.User this[int iIndex]
        {
            get { return m_oUsersList[iIndex]; }
            set { m_oUsersList[iIndex] = value; }
        }

        #endregion

        #region Interface Function

        public void Add(Model.User oUser)
        {
            // Check weather exist user with same name
            if (null != FindUser(oUser.UserName))
            {
                Utils.Log.log("BLL throw an exception when add user. Reason: User name already exist.");
                throw new BllException(ExceptionType.UserAlreadyExist);
            }

            // Allot a UID for this user
            reloadAndSetNextUid();
            // Any UID the caller set, such as the -1 from the other overload, is overwritten here.
            oUser.UID = m_iNextUid;

            // reloadAndSetNextUid has just replaced m_oUsersList with freshly loaded data, so the
            // user is appended to that list before it is flushed.
            m_oUsersList.Add(oUser);
            m_iUserDal.Flush(m_oUsersList);
        }

        public void Add(string szUserName, string szPassword, Model.UserType userType,
                                                    Model.Right adRight, Model.Right userRight)
        {
            Model.User oUser = new Model.User();
            // Placeholder only; Add assigns the real UID.
            oUser.UID = -1;
            oUser.UserName = szUserName;
            oUser.Password = szPassword;
            oUser.UserType = userType;
            oUser.ADRight = adRight;
            oUser.UserRight = userRight;
            Add(oUser);
        }

        public void Update(Model.User oUser)
        {
            // Users are matched by UID, so a changed UserName is copied onto the stored entry.
            Model.User oUserOrg = FindUser(oUser.UID);
            if (null == oUserOrg)
            {
                Utils.Log.log("BLL throw an exception when update user. Reason: The specified user can not be found.");
                throw new BllException(ExceptionType.UserNotFound);
            }

            // Update the information of user

            oUserOrg.UID = oUser.UID;
            oUserOrg.UserName = oUser.UserName;
            oUserOrg.Password = oUser.Password;
            oUserOrg.UserType = oUser.UserType;
            oUserOrg.ADRight = oUser.ADRight;
            oUserOrg.UserRight = oUser.UserRight;

            // The fields are copied onto the stored object rather than replacing it, so references
            // to that object held elsewhere see the change.
            m_iUserDal.Flush(m_oUsersList);
        }

        public void ChangePassword(int iUid, string szPassword)
        {
            Model.User oUser = FindUser(iUid);
            if (null == oUser)
            {
                Utils.Log.log("BLL throw an exception when change user's password. Reason: The specified user can not be found.");
                throw new BllException(ExceptionType.UserNotFound);
            }

            // A failed save puts the old password back, so the stored user and the list agree.
            string szOldPassword = oUser.Password;
            oUser.Password = szPassword;
            try
            {
                m_iUserDal.Flush(m_oUsersList);
            }
            catch (Exception)
            {
                oUser.Password = szOldPassword;
                throw;
            }
        }

        public void Delete(int iUid)
        {
            // An unknown UID throws UserNotFound before anything changes; otherwise the exact
            // object found is removed and the shortened list is persisted.
            Model.User oUser = FindUser(iUid);
            if (null == oUser)
            {
                Utils.Log.log("BLL throw an exception when delete user by ID. Reason: The specified user can not be found.");
                throw new BllException(ExceptionType.UserNotFound);
            }

            m_oUsersList.Remove(oUser);
            m_iUserDal.Flush(m_oUsersList);
        }

        public void Delete(string szUserName)
        {
            Model.User oUser = FindUser(szUserName);
            if (null == oUser)
            {
                Utils.Log.log("BLL throw an exception when delete user by name. Reason: The specified user can not be found.");
                throw new BllException(ExceptionType.UserNotFound);
            }

            m_oUsersList.Remove(oUser);
            m_iUserDal.Flush(m_oUsersList);
        }

        public void clear()
        {
            // Flushing the empty list removes every stored user.
            m_oUsersList.Clear();
            m_iUserDal.Flush(m_oUsersList);
        }

        public void Load()
        {
            try
            {
                // On failure the message is logged and the exception rethrown, and the previous
                // list stays in place.
                m_oUsersList = m_iUserDal.Load();
            }
            catch (Exception ex)
            {
                Utils.Log.log("BLL catch an exception when load user data from DB. Exception message: " + ex.Message);
                // Re the exception but not change it for hiding the implement of DAL layer
                throw ex;
            }
        }

        public void Flush()
        {
            m_iUserDal.Flush(m_oUsersList);
        }

        public Model.User FindUser(int iUid)
        {
            foreach (Model.User oUser in m_oUsersList)
            {
                if (oUser.UID == iUid)
                {
                    return oUser;
                }
            }

            return null;
        }

        public Model.User FindUser(string szUserName)
        {
            foreach (Model.User oUser in m_oUsersList)
            {
                // ignore upcase and downcase while comparing user name
                if (oUser.UserName.ToUpper().Trim() == szUserName.ToUpper().Trim())
                {
                    return oUser;
                }
            }

            return null;
        }

        #endregion

        #region inner function

        private void reloadAndSetNextUid()
        {
            // Stored UIDs 1, 4 and 2 give a maximum of 4, so the next UID is 5; an empty store
            // gives 1. Because the search starts from 0, negative UIDs never lower the result.
            m_iNextUid = 0;
            // Load runs first so that users written since the last load are counted too.
            Load();
            foreach (Model.User oUser in m_oUsersList)
            {
                if (m_iNextUid < oUser.UID)
                    m_iNextUid = oUser.UID;
            }
            m_iNextUid++;
        }

        #endregion
    }
}
