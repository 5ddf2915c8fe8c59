/*
 * Three helpers work on the XML user store file. CreateXmlFile writes a new file holding only an
 * XML declaration and an empty Users root. WriteXmlFile appends the two built-in users to that
 * root, and EncryptXmlFile encrypts the Users element through DesClass. Each one loads the file
 * from disk and saves it back, so they share no state. Each logs its exceptions and swallows them,
 * so callers are never told of a failure.
 */
using System;
using System.Xml;
using Utils;
using des_namespace;


namespace XmlDAL
{
	class Utils
	{
		/// <summary>
		/// These names and passwords are written verbatim as inner text by GetAdminNode and
		/// GetStatusNode.
		/// </summary>
		public const string BUILD_IN_ADMIN_NAME = "admin";
		public const string BUILD_IN_ADMIN_PWD = "readwrite";
		public const string BUILD_IN_USER_NAME = "status";
		public const string BUILD_IN_USER_PWD = "readonly";

		/// <summary>
		/// Create new file
		/// </summary>
		/// <param name="fileName"></param>
		public static void CreateXmlFile(string fileName)
		{
			//创造XmlDocument对象
			XmlDocument xmldoc = new XmlDocument();
			XmlNode declaration = xmldoc.CreateXmlDeclaration("1.0", "utf-8", null);
			xmldoc.AppendChild(declaration); //建立XML的声明段：<?xmlversion="1.0"  encoding="UTF-8"?>

			//创建根节点
			XmlNode rootnode = xmldoc.CreateElement("Users");

			xmldoc.AppendChild(rootnode); //创建根节点
			try
			{
				// A failed save is only logged, so the caller cannot tell that no file was
				// written.
				xmldoc.Save(fileName);
			}
			catch (Exception e)
			{
				global::Utils.Log.log("Filename: Util.cs. Exception occur when CreateXmlFile: ", e.Message);
			}
		}
		//Write exisiting file
		public static void WriteXmlFile(string fileName)
		{

			XmlDocument xmldoc = new XmlDocument();
			try
			{
				xmldoc.Load(fileName);
				// get root node
				XmlNode rootNode = xmldoc.SelectSingleNode("Users");

				// Without a Users root nothing is appended, yet the file is still saved. Each call
				// appends both users again, so running it twice leaves two entries each for uid 0
				// and uid 1.
				if (rootNode != null)
				{
					rootNode.AppendChild(GetAdminNode(xmldoc));
					rootNode.AppendChild(GetStatusNode(xmldoc));
				}
				xmldoc.Save(fileName);

			}
			catch (Exception ex)
			{
				global::Utils.Log.log("Filename: Util.cs. Exception when WriteXmlFile: ", ex.Message);
			}
		}
		/// <summary>
		/// Builds the admin entry: uid 0, type admin, and ReadWrite for both ADRight and UserRight,
		/// each enum stored as its integer value.
		/// </summary>
		private static XmlElement GetAdminNode(XmlDocument xmldoc)
		{
			//Define node
			XmlElement userNode = xmldoc.CreateElement("User");
			XmlElement uidNode = xmldoc.CreateElement("uid");
			//Set inner Text
			uidNode.InnerText = Convert.ToString(0);
			userNode.AppendChild(uidNode);
			//define name node
			XmlElement nameNode = xmldoc.CreateElement("name");
			//Set inner Text
			nameNode.InnerText = BUILD_IN_ADMIN_NAME;
			userNode.AppendChild(nameNode);
			//define password node
			XmlElement pwdNode = xmldoc.CreateElement("password");
			//Set inner Text
			pwdNode.InnerText = BUILD_IN_ADMIN_PWD;
			userNode.AppendChild(pwdNode);

			XmlElement typeNode = xmldoc.CreateElement("type");
			typeNode.InnerText = Convert.ToString((int)Model.UserType.admin);
			userNode.AppendChild(typeNode);

			XmlElement adrightNode = xmldoc.CreateElement("ADRight");
			adrightNode.InnerText = Convert.ToString((int)Model.Right.ReadWrite);
			userNode.AppendChild(adrightNode); 

			XmlElement userRightNode = xmldoc.CreateElement("UserRight");
			userRightNode.InnerText = Convert.ToString((int)Model.Right.ReadWrite);
			userNode.AppendChild(userRightNode);
			return userNode;
		}
		/// <summary>
		/// Same layout as the admin entry, but with uid 1, type user and ReadOnly rights; UserForm
		/// protects uid 0, not uid 1.
		/// </summary>
		private static XmlElement GetStatusNode(XmlDocument xmldoc)
		{
			//Define node
			XmlElement userNode = xmldoc.CreateElement("User");
			XmlElement uidNode = xmldoc.CreateElement("uid");
			//Set inner Text
			uidNode.InnerText = Convert.ToString(1);
			userNode.AppendChild(uidNode);

			//define name node
			XmlElement nameNode = xmldoc.CreateElement("name");
			//Set inner Text
			nameNode.InnerText = BUILD_IN_USER_NAME;
			userNode.AppendChild(nameNode);
			//define password node
			XmlElement pwdNode = xmldoc.CreateElement("password");
			//Set inner Text
			pwdNode.InnerText = BUILD_IN_USER_PWD;
			userNode.AppendChild(pwdNode);

			XmlElement typeNode = xmldoc.CreateElement("type");
			typeNode.InnerText = Convert.ToString((int)Model.UserType.user);
			userNode.AppendChild(typeNode);

			XmlElement adrightNode = xmldoc.CreateElement("ADRight");
			adrightNode.InnerText = Convert.ToString((int)Model.Right.ReadOnly);
			userNode.AppendChild(adrightNode);

			XmlElement userRightNode = xmldoc.CreateElement("UserRight");
			userRightNode.InnerText = Convert.ToString((int)Model.Right.ReadOnly);
			userNode.AppendChild(userRightNode);

			return userNode;
		}

		public static void EncryptXmlFile(string fileName)
		{
			XmlDocument xmldoc = new XmlDocument();
			try 
			{
				xmldoc.Load(fileName);
			} catch (Exception ex) {
				global::Utils.Log.log("Load file failed. File name:{0}",ex.Message);
				// When the load fails, the file is left untouched and no encryption is attempted.
				return;
			}
			
			DesClass crypt = DesClass.getInstance();
			crypt.Encrypt(xmldoc, "Users", "EntryElemId", crypt.encryptor, "SAGTKEYNAME");

			// If this save fails, the error is only logged and the file on disk is not replaced.
			try
			{
				xmldoc.Save(fileName);
			}
			catch(Exception ex){
				global::Utils.Log.log("Save file failed. Reason:{0}", ex.Message);
			}
		}
	}
}
