using System.Collections.Generic;
using Model;

namespace DAL
{
    /// <summary>
    /// Storage contract for the tool's user list. EditUser and DelUser find a user by user name, so
    /// names act as the key.
    /// </summary>
    public interface IUserDAL
    {
        /// <summary>
        /// Loads the conyainer of users
        /// </summary>
        /// <returns>a contaner of users.</returns>
        IList<User> Load();

        /// <summary>
        /// Saves the container of users
        /// </summary>
        /// <param name="oUsers">the container to save</param>
        void Flush(IList<User> oUsers);

        /// <summary>
        /// Adds the user to the container.
        /// </summary>
        /// <param name="oUser"></param>
        void AddUser(User oUser);

        /// <summary>
        /// Edits the user - replace the user name strUserName by oNewUser
        /// </summary>
        /// <param name="strUserName">the user name to replace</param>
        /// <param name="oNewUser">the new user</param>
        void EditUser(string strUserName, User oNewUser);

        /// <summary>
        /// Deletes the user added by user name.
        /// </summary>
        /// <param name="strUserName">Name of the user.</param>
        void DelUser(string strUserName);
    }
}
