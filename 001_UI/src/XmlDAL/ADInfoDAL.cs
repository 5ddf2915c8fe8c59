/*
 * Keeps a list of AD connection records in AdInfos.xml as child elements of an ADInfos root, with
 * one child element per field. The constructor loads the file once into m_oXmlDoc, and every later
 * call shares that single in-memory document. Each public method first runs DecryptXml on it. The
 * writing methods then change the tree, run EncryptXml and save the whole document back to the
 * same file, while Load only reads after decrypting. Records are looked up by the exact text of
 * their DomainName element.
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
    public class ADInfoDAL:DAL.IADInfoDAL
    {
        #region IADInfoDal Members
        /// <summary>
        /// This is a relative name, so the existence check and every Save resolve it against the
        /// process's current directory.
        /// </summary>
        const string XmlFileName = "AdInfos.xml";
        /// <summary>
        /// Lives as long as the object; writes change it before saving, so if Save throws, the
        /// in-memory tree already holds the change.
        /// </summary>
        XmlDocument m_oXmlDoc = new XmlDocument();

        public ADInfoDAL()
        {
            init();
        }
        /// <summary>
        /// Returns null, not an empty list, when no ADInfos root is found; an existing root with no
        /// children gives an empty list.
        /// </summary>
        public IList<Model.ADInfo> Load()
        {
            IList<Model.ADInfo> oADInfosList = new List<Model.ADInfo>();
            DecryptXml();

            XmlNode Root = m_oXmlDoc.SelectSingleNode("ADInfos");
            if (Root == null)
            {
                Log.log("Fatal error: Method Load(), Read AdInfo Xml node error!");
                return null;
            }
            XmlNodeList nodeList = Root.ChildNodes;
            foreach (XmlNode nodeADInfo in nodeList)
            {
                Model.ADInfo oADInfo= new Model.ADInfo();

                // Every child of the root is cast to XmlElement whatever its name, so both ADinfo
                // and ADInfo children are read, while a comment or other non-element child would
                // make the cast throw.
                XmlElement xmlADInfo = (XmlElement)nodeADInfo;
                XmlNodeList subNodeList = xmlADInfo.ChildNodes;
                foreach (XmlNode xmlNode in subNodeList)
                {
                    // Field elements are matched by exact, case-sensitive name. Unknown names are
                    // skipped, missing ones leave the new object's fields as constructed, and a
                    // later duplicate overwrites an earlier one.
                    switch (xmlNode.Name)
                    {
                        case "Id":
                            // Convert.ToInt32 throws FormatException on empty or non-numeric text,
                            // which ends the whole Load.
                            oADInfo.ID = Convert.ToInt32(xmlNode.InnerText); 
                            break;
                        case "DomainName":
                            oADInfo.DomainName = xmlNode.InnerText; 
                            break;
                        case "NetbiosDomain":
                            oADInfo.NetbiosDomain = xmlNode.InnerText; 
                            break;
                        case "ip":
                            oADInfo.IP = xmlNode.InnerText; 
                            break;
                        case "port":
                            oADInfo.Port = xmlNode.InnerText; 
                            break;
                        case "SearchingDN":
                            oADInfo.SearchingDN = xmlNode.InnerText; 
                            break;
                        case "DnType":
                            // The stored number is cast straight to the enum, so a value such as 2
                            // is accepted even if no DnType member has it.
                            oADInfo.DnType = (Model.DnType)Convert.ToInt32(xmlNode.InnerText); 
                            break;
                        case "SearchingPwd":
                            oADInfo.SearchingPwd = xmlNode.InnerText; 
                            break;
                        default:

                            break;

                    }
                }
                oADInfosList.Add(oADInfo);

            }
            return oADInfosList;
        }

        /// <summary>
        /// Replaces every record with the given list: RemoveAll clears the root's children and
        /// attributes, then one element per list item is rebuilt in the same field order that Load
        /// reads.
        /// </summary>
        public void Flush(IList<Model.ADInfo> oADInfosList)
        {
            DecryptXml();
            XmlNode Root = m_oXmlDoc.SelectSingleNode("ADInfos");
            if (Root == null)
            {
                Log.log("Fatal error: Method Flush(IList<ADInfo>), Read AdInfo Xml node error!");
                return;
            }
            Root.RemoveAll(); //先将原有节点全部去掉
            //再逐个添加列表中的所有节点.
            foreach (Model.ADInfo oADInfo in oADInfosList)
            {
                //将一个ADinfo节点添加到根节点下.每个节点应该有几项属性,这些属性也应该作为节点添加到节点下
                XmlElement xmlADinfoElem = m_oXmlDoc.CreateElement("ADinfo");

                XmlElement xmlId = m_oXmlDoc.CreateElement("Id");
                xmlId.InnerText = Convert.ToString(oADInfo.ID);
                xmlADinfoElem.AppendChild(xmlId);

                XmlElement xmlDomainName = m_oXmlDoc.CreateElement("DomainName");
                xmlDomainName.InnerText = oADInfo.DomainName;
                xmlADinfoElem.AppendChild(xmlDomainName);

                XmlElement xmlNetbiosDomain = m_oXmlDoc.CreateElement("NetbiosDomain");
                xmlNetbiosDomain.InnerText = oADInfo.NetbiosDomain;
                xmlADinfoElem.AppendChild(xmlNetbiosDomain);

                XmlElement xmlIP = m_oXmlDoc.CreateElement("ip");
                xmlIP.InnerText = oADInfo.IP;
                xmlADinfoElem.AppendChild(xmlIP);

                XmlElement xmlPort = m_oXmlDoc.CreateElement("port");
                xmlPort.InnerText = oADInfo.Port;
                xmlADinfoElem.AppendChild(xmlPort);

                XmlElement xmlSearchingDN = m_oXmlDoc.CreateElement("SearchingDN");
                xmlSearchingDN.InnerText = oADInfo.SearchingDN;
                xmlADinfoElem.AppendChild(xmlSearchingDN);

                XmlElement xmlDnType = m_oXmlDoc.CreateElement("DnType");
                // DnType is written as its underlying integer, for example "2", which is what
                // Load's Convert.ToInt32 and cast expect.
                xmlDnType.InnerText = Convert.ToString((int)oADInfo.DnType);
                xmlADinfoElem.AppendChild(xmlDnType);

                XmlElement xmlSearchingPwd = m_oXmlDoc.CreateElement("SearchingPwd");
                xmlSearchingPwd.InnerText = oADInfo.SearchingPwd;
                xmlADinfoElem.AppendChild(xmlSearchingPwd);

                // Records built here are named ADinfo, while GetXmlAdInfoNode names them ADInfo;
                // Load, Edit and Delete ignore the record element's name, so both forms are
                // handled alike.
                Root.AppendChild(xmlADinfoElem);

            }
            // Encryption runs on the in-memory document before the save, so the file receives the
            // output of EncryptXml rather than the plain tree.
            EncryptXml();
            try
            {
                //保存修改之后的文档对象模型
                m_oXmlDoc.Save(XmlFileName);

            }
            catch (Exception exp)
            {
                // The error is logged and rethrown, so the caller still sees the failure.
                Log.log("Save file failed. Reason:{0}", exp.Message);
                throw;
            }

        }

        #endregion
        #region private methord

        /// <summary>
        /// A missing file is only logged and shown in a message box, leaving m_oXmlDoc empty; a
        /// file that exists but cannot be parsed makes Load throw out of the constructor.
        /// </summary>
        private void init()
        {
            if (File.Exists(XmlFileName))
            {
                m_oXmlDoc.Load(XmlFileName);
            }
            else
            {
                string strError = string.Format("File does not exit. File:{0}", XmlFileName);
                Log.log(strError);
                MessageBox.Show(strError);
            }
        }

        /// <summary>
        /// Both helpers use the same DesClass singleton and key name string, so what EncryptXml
        /// produces is what DecryptXml is given on the next public call.
        /// </summary>
        private void EncryptXml()
        {
            DesClass des = DesClass.getInstance();
            des.Encrypt(m_oXmlDoc, "ADInfos", "EntryElemId", des.encryptor, "SAGTKEYNAME");
        }
        private void DecryptXml()
        {
            DesClass des = DesClass.getInstance();
            des.Decrypt(m_oXmlDoc, des.decryptor, "SAGTKEYNAME");
        }

        /// <summary>
        /// Builds a detached ADInfo element owned by m_oXmlDoc with the same fields and order as
        /// Flush; the caller must still append or insert it into the tree.
        /// </summary>
        private XmlElement GetXmlAdInfoNode(Model.ADInfo oADInfo)
        {
            //将一个ADInfo节点添加到根节点下.每个节点应该有几项属性,这些属性也应该作为节点添加到节点下
            XmlElement xmlAdinfoElem = m_oXmlDoc.CreateElement("ADInfo");

            XmlElement xmlID = m_oXmlDoc.CreateElement("Id");
            xmlID.InnerText = Convert.ToString(oADInfo.ID);
            xmlAdinfoElem.AppendChild(xmlID);

            XmlElement xmlDomainName = m_oXmlDoc.CreateElement("DomainName");
            xmlDomainName.InnerText = oADInfo.DomainName;
            xmlAdinfoElem.AppendChild(xmlDomainName);

            XmlElement xmlNetbiosDomain = m_oXmlDoc.CreateElement("NetbiosDomain");
            xmlNetbiosDomain.InnerText = oADInfo.NetbiosDomain;
            xmlAdinfoElem.AppendChild(xmlNetbiosDomain);

            XmlElement xmlIP = m_oXmlDoc.CreateElement("ip");
            xmlIP.InnerText = oADInfo.IP;
            xmlAdinfoElem.AppendChild(xmlIP);

            XmlElement xmlPort = m_oXmlDoc.CreateElement("port");
            xmlPort.InnerText = oADInfo.Port;
            xmlAdinfoElem.AppendChild(xmlPort);

            XmlElement xmlSearchingDN = m_oXmlDoc.CreateElement("SearchingDN");
            xmlSearchingDN.InnerText = oADInfo.SearchingDN;
            xmlAdinfoElem.AppendChild(xmlSearchingDN);

            XmlElement xmlDnType = m_oXmlDoc.CreateElement("DnType");
            xmlDnType.InnerText = Convert.ToString((int)oADInfo.DnType);
            xmlAdinfoElem.AppendChild(xmlDnType);

            XmlElement xmlSearchingPwd = m_oXmlDoc.CreateElement("SearchingPwd");
            xmlSearchingPwd.InnerText = oADInfo.SearchingPwd;
            xmlAdinfoElem.AppendChild(xmlSearchingPwd);

            return xmlAdinfoElem;
        }
        #endregion

        #region IADInfoDal Members


        /// <summary>
        /// Appends the new record after the existing ones with no check for an existing DomainName,
        /// so two records can share a name and Edit and Delete then reach only the first.
        /// </summary>
        public void Add(Model.ADInfo oADInfo)
        {
            DecryptXml();
            XmlNode Root = m_oXmlDoc.SelectSingleNode("ADInfos");
            if (Root == null)
            {
                Log.log("Fatal error: Method Add(ADInfo), Read AdInfo Xml node error!");
                return;
            }

            Root.AppendChild(GetXmlAdInfoNode(oADInfo));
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
        /// The replacement element is built before the search, so it is created even when no record
        /// matches; with no match nothing is encrypted or saved, and the method returns silently.
        /// </summary>
        public void Edit(string strDomainName, Model.ADInfo oNewAdInfo)
        {
            DecryptXml();
            XmlNode Root = m_oXmlDoc.SelectSingleNode("ADInfos");
            if (Root == null)
            {
                Log.log("Fatal error: Method Edit(string,ADInfo) Read AdInfo Xml node error!");
                return;
            }

            XmlElement xmlADInfoElem = GetXmlAdInfoNode(oNewAdInfo);

            XmlNodeList nodeList = Root.ChildNodes;
            foreach (XmlNode nodeADInfo in nodeList)
            {
                XmlElement xmlADinfo = (XmlElement)nodeADInfo;
                XmlNodeList subNodeList = xmlADinfo.ChildNodes;
                foreach (XmlNode xmlNode in subNodeList)
                {
                    // The comparison is ordinal and case-sensitive, so "corp.local" does not match
                    // "CORP.local"; the first match in document order wins.
                    if (xmlNode.Name == "DomainName" && xmlNode.InnerText == strDomainName)
                    {
                        // Returning straight after ReplaceChild means the live child lists are not
                        // enumerated further once the tree has changed.
                        Root.ReplaceChild(xmlADInfoElem, xmlADinfo);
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
        /// Removes only the first record whose DomainName equals strDomainName exactly; an
        /// unmatched name leaves the file untouched and reports nothing.
        /// </summary>
        public void Delete(string strDomainName)
        {
            DecryptXml();
            XmlNode Root = m_oXmlDoc.SelectSingleNode("ADInfos");
            if (Root == null)
            {
                Log.log("Fatal error: Method Delete(string) Read AdInfo Xml node error!");
                return;
            }

            XmlNodeList nodeList = Root.ChildNodes;
            foreach (XmlNode nodeADInfo in nodeList)
            {
                XmlElement xmlADInfoElem = (XmlElement)nodeADInfo;
                XmlNodeList subNodeList = xmlADInfoElem.ChildNodes;
                foreach (XmlNode xmlNode in subNodeList)
                {
                    if (xmlNode.Name == "DomainName" && xmlNode.InnerText == strDomainName)
                    {
                        // RemoveChild is followed by a return, so the foreach over the live
                        // ChildNodes list never continues past the removal.
                        Root.RemoveChild(nodeADInfo);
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
