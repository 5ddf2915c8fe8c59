/*
 * Stores application user accounts in Users.xml as User elements under a Users root, each holding
 * uid, name, password, type and two right fields as child elements. The constructor makes sure the
 * file exists, creating and preparing it through the Utils helpers if needed, and loads it into
 * m_oXmlDoc, which every later call shares. Each public method decrypts that document first. The
 * writing methods then change it, encrypt it and save it to the same file. Records are matched by
 * the exact text of their name element.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows.Forms;
using System.Xml;
using des_namespace;
using System.Collections;
using System.Collections.Generic;
using Utils;
namespace XmlDAL
{
    public class UserDAL:DAL.IUserDAL
    {
        #region IUserDal Members
        /// <summary>
        /// This is a relative path, resolved against the current directory for the existence
        /// checks, the Load and every Save.
        /// </summary>
        const string XmlFileName = "Users.xml";
        XmlDocument m_oXmlDoc = new XmlDocument();
        public UserDAL()
        {
            init();
        }
        /// <summary>
        /// Gives null when no Users root is found, and an empty list for a root without children.
        /// </summary>
        public IList<Model.User> Load()
        {
            IList<Model.User> oUsersList = new List<Model.User>();
            DecryptXml();

            XmlNode Root = m_oXmlDoc.SelectSingleNode("Users");
            if (Root == null)
            {
                Log.log("Fatal error: Method Load(), Read User Xml node error!");
                return null;
            }
            XmlNodeList nodeList = Root.ChildNodes;
            foreach (XmlNode nodeUser in nodeList)
            {
                Model.User oUser = new Model.User();

                // Each child of the root must be an element, since the cast throws on any other
                // node type; its own name is not checked.
                XmlElement xmlUser = (XmlElement)nodeUser;
                XmlNodeList subNodeList = xmlUser.ChildNodes;
                foreach (XmlNode xmlNode in subNodeList)
                {
                    // Unknown field names are ignored and missing ones keep the values the new
                    // User was constructed with; numeric fields throw FormatException on empty or
                    // non-numeric text.
                    switch (xmlNode.Name)
                    {
                        case "uid":
                            oUser.UID = Convert.ToInt32(xmlNode.InnerText);
                            break;
                        case "name":
                            oUser.UserName = xmlNode.InnerText;
                            break;
                        case "password":
                            oUser.Password = xmlNode.InnerText;
                            break;
                        case "type":
                            oUser.UserType = (Model.UserType)Convert.ToInt32(xmlNode.InnerText);
                            break;
                        case "ADRight":
                            // ADRight and UserRight share the Model.Right type, and each stored
                            // integer is cast without a range check, so "3" becomes (Right)3
                            // whether or not a member has that value.
                            oUser.ADRight = (Model.Right)Convert.ToInt32(xmlNode.InnerText);
                            break;
                        case "UserRight":
                            oUser.UserRight = (Model.Right)Convert.ToInt32(xmlNode.InnerText);
                            break;
                        default:

                            break;

                    }
                }
                oUsersList.Add(oUser);

            }
            return oUsersList;
        }

        /// <summary>
        /// Rebuilds the file from the list: RemoveAll drops every child and attribute of the root,
        /// then one User element per item is appended in list order.
        /// </summary>
        public void Flush(IList<Model.User> oUsersList)
        {
            DecryptXml();
            XmlNode Root = m_oXmlDoc.SelectSingleNode("Users");
            if (Root == null)
            {
                Log.log("Fatal error: Method Flush(IList<User>) Read User Xml node error!");
                return;
            }
            Root.RemoveAll(); //先将原有节点全部去掉
            //再逐个添加列表中的所有节点.
            foreach (Model.User oUser in oUsersList)
            {
                //将一个User节点添加到根节点下.每个节点应该有几项属性,这些属性也应该作为节点添加到节点下
                XmlElement xmlUserElem = m_oXmlDoc.CreateElement("User");

                XmlElement xmlUID = m_oXmlDoc.CreateElement("uid");
                xmlUID.InnerText = Convert.ToString(oUser.UID);
                xmlUserElem.AppendChild(xmlUID);

                XmlElement xmlName = m_oXmlDoc.CreateElement("name");
                xmlName.InnerText = oUser.UserName;
                xmlUserElem.AppendChild(xmlName);

                XmlElement xmlPassword = m_oXmlDoc.CreateElement("password");
                xmlPassword.InnerText = oUser.Password;
                xmlUserElem.AppendChild(xmlPassword);

                XmlElement xmlType = m_oXmlDoc.CreateElement("type");
                // Enums are written as their underlying integers so that Load can parse them back
                // with Convert.ToInt32.
                xmlType.InnerText = Convert.ToString((int)oUser.UserType);
                xmlUserElem.AppendChild(xmlType);

                XmlElement xmlADRight = m_oXmlDoc.CreateElement("ADRight");
                xmlADRight.InnerText = Convert.ToString((int)oUser.ADRight);
                xmlUserElem.AppendChild(xmlADRight);

                XmlElement xmlRight = m_oXmlDoc.CreateElement("UserRight");
                xmlRight.InnerText = Convert.ToString((int)oUser.UserRight);
                xmlUserElem.AppendChild(xmlRight);

                Root.AppendChild(xmlUserElem);

            }
            // The tree is encrypted in memory before Save, so the file gets EncryptXml's output; a
            // Save failure is logged and rethrown with the change already in m_oXmlDoc.
            EncryptXml();
            try
            {
                //保存修改之后的文档对象模型
                m_oXmlDoc.Save(XmlFileName);

            }
            catch (Exception exp)
            {
                Log.log("Save file failed. Reason:{0}", exp.Message);
                throw;
            }


        }


        #endregion
        #region private methord

        /// <summary>
        /// A missing file is created and checked again, and init stops quietly if it is still
        /// absent; otherwise the Utils helpers fill and encrypt it before the shared Load below
        /// reads it.
        /// </summary>
        private void init()
        {
            if (!File.Exists(XmlFileName))
            {
                //create new users file
                Utils.CreateXmlFile(XmlFileName);
                // If creation failed, returning leaves m_oXmlDoc empty and skips the Load attempt.
                if (!File.Exists(XmlFileName))
                {
                    return;
                }

                //create new encrypt Xml file..
                Utils.WriteXmlFile(XmlFileName);
                Utils.EncryptXmlFile(XmlFileName);
            }

            try
            {
                // Any load exception is only logged, so the constructor does not throw from here
                // and the object can exist with an unloaded document.
                m_oXmlDoc.Load(XmlFileName);
            }
            catch (Exception exp)
            {
                Log.log("Filename: UserDAL.cs. Exception in method init(). Exp={0}", exp);
            }
        }

        /// <summary>
        /// Uses the same DesClass singleton and key name string as DecryptXml, so the two calls
        /// pair up across successive methods.
        /// </summary>
        private void EncryptXml()
        {
            DesClass des = DesClass.getInstance();
            des.Encrypt(m_oXmlDoc, "Users", "EntryElemId", des.encryptor, "SAGTKEYNAME");
        }
        private void DecryptXml()
        {
            DesClass des = DesClass.getInstance();
            des.Decrypt(m_oXmlDoc, des.decryptor, "SAGTKEYNAME");
        }

        /// <summary>
        /// Creates a detached User element in m_oXmlDoc with the same fields and order as Flush;
        /// callers insert it themselves.
        /// </summary>
        private XmlElement GetXmlUserNode(Model.User oUser)
        {
            //将一个User节点添加到根节点下.每个节点应该有几项属性,这些属性也应该作为节点添加到节点下
            XmlElement xmlUserElem = m_oXmlDoc.CreateElement("User");

            XmlElement xmlUID = m_oXmlDoc.CreateElement("uid");
            xmlUID.InnerText = Convert.ToString(oUser.UID);
            xmlUserElem.AppendChild(xmlUID);

            XmlElement xmlName = m_oXmlDoc.CreateElement("name");
            xmlName.InnerText = oUser.UserName;
            xmlUserElem.AppendChild(xmlName);

            XmlElement xmlPassword = m_oXmlDoc.CreateElement("password");
            xmlPassword.InnerText = oUser.Password;
            xmlUserElem.AppendChild(xmlPassword);

            XmlElement xmlType = m_oXmlDoc.CreateElement("type");
            xmlType.InnerText = Convert.ToString((int)oUser.UserType);
            xmlUserElem.AppendChild(xmlType);

            XmlElement xmlADRight = m_oXmlDoc.CreateElement("ADRight");
            xmlADRight.InnerText = Convert.ToString((int)oUser.ADRight);
            xmlUserElem.AppendChild(xmlADRight);

            XmlElement xmlRight = m_oXmlDoc.CreateElement("UserRight");
            xmlRight.InnerText = Convert.ToString((int)oUser.UserRight);
            xmlUserElem.AppendChild(xmlRight);

            return xmlUserElem;
        }
        #endregion
        #region IUserDal Members


        /// <summary>
        /// Appends without checking whether the name already exists; EditUser and DelUser then
        /// reach only the first record with that name.
        /// </summary>
        public void AddUser(Model.User oUser)
        {
            DecryptXml();
            XmlNode Root = m_oXmlDoc.SelectSingleNode("Users");
            if (Root == null)
            {
                Log.log("Fatal error: Method AddUser(User), Read User Xml node error!");
                return;
            }

            Root.AppendChild(GetXmlUserNode(oUser));
            EncryptXml();
            try
            {
                //保存修改之后的文档对象模型
                m_oXmlDoc.Save(XmlFileName);

            }
            catch (Exception exp)
            {
                Log.log("Save file failed. Reason:{0}", exp.Message);
                throw;
            }
        }

        /// <summary>
        /// Builds the replacement up front, then replaces the first User whose name element equals
        /// strUserName by ordinal, case-sensitive comparison; with no match nothing is encrypted or
        /// saved.
        /// </summary>
        public void EditUser(string strUserName, Model.User oNewUser)
        {
            DecryptXml();
            XmlNode Root = m_oXmlDoc.SelectSingleNode("Users");
            if (Root == null)
            {
                Log.log("Fatal error: Method EditUser(string, User), Read User Xml node error!");
                return; 
            }

            XmlElement xmlUserElem = GetXmlUserNode(oNewUser);

            XmlNodeList nodeList = Root.ChildNodes;
            foreach (XmlNode nodeUser in nodeList)
            {
                XmlElement xmlUser = (XmlElement)nodeUser;
                XmlNodeList subNodeList = xmlUser.ChildNodes;
                foreach (XmlNode xmlNode in subNodeList)
                {
                    if (xmlNode.Name == "name" && xmlNode.InnerText == strUserName)
                    {
                        // The method returns right after ReplaceChild, so the loops over the
                        // now-changed live node lists do not resume.
                        Root.ReplaceChild(xmlUserElem, xmlUser);
                        EncryptXml();
                        try
                        {
                            //保存修改之后的文档对象模型
                            m_oXmlDoc.Save(XmlFileName);
                        }
                        catch (Exception exp)
                        {
                            Log.log("Save file failed. Reason:{0}", exp.Message);
                            throw;
                        }
                        return;
                    }
                }

            }

             
        }

        /// <summary>
        /// Deletes only the first record named strUserName exactly; an unknown name changes nothing
        /// and raises no error.
        /// </summary>
        public void DelUser(string strUserName)
        {
            DecryptXml();
            XmlNode Root = m_oXmlDoc.SelectSingleNode("Users");
            if (Root == null)
            {
                Log.log("Fatal error: Method DelUser(string), Read User Xml node error!");
                return;
            }

            XmlNodeList nodeList = Root.ChildNodes;
            foreach (XmlNode nodeUser in nodeList)
            {
                XmlElement xmlUser = (XmlElement)nodeUser;
                XmlNodeList subNodeList = xmlUser.ChildNodes;
                foreach (XmlNode xmlNode in subNodeList)
                {
                    if (xmlNode.Name == "name" && xmlNode.InnerText == strUserName)
                    {
                        // Removal is followed by encrypt, save and return, so the foreach over the
                        // live ChildNodes list is never advanced after the node is gone.
                        Root.RemoveChild(nodeUser);
                        EncryptXml();
                        try
                        {
                            //保存修改之后的文档对象模型
                            m_oXmlDoc.Save(XmlFileName);
                        }
                        catch (Exception exp)
                        {
                            Log.log("Save file failed. Reason:{0}", exp.Message);
                            throw;
                        }
                        return;
                    }
                }

            }

        }
        #endregion
    }
}
