using System;
using System.Security.Cryptography;
using System.Text;

namespace des_namespace
{
	/// <summary>
	/// Singleton that holds one DES provider for encrypting and one for decrypting. Both are built
	/// from the static key and IV, so initKeyInfo must run before the first getInstance call.
	/// </summary>
	class DesClass
	{
		private DESCryptoServiceProvider encryptor_;
		private DESCryptoServiceProvider decryptor_;
		private static byte[] bytekey;
		private static byte[] byteiv;
		public DESCryptoServiceProvider encryptor
		{
			get { return encryptor_; }
		}
		public DESCryptoServiceProvider decryptor
		{
			get { return decryptor_; }
		}

		/// <summary>
		/// Each character becomes one ASCII byte. DES needs an 8-byte key and an 8-byte IV, so the
		/// strings must be 8 characters long or the provider setters throw later. Calling this
		/// after the instance exists does not change providers that were already built.
		/// </summary>
		public static void initKeyInfo(string key, string iv)
		{
			bytekey = Encoding.ASCII.GetBytes(key);
			byteiv = Encoding.ASCII.GetBytes(iv);
		}

		public static DesClass DesClassObj;

		/// <summary>
		/// The instance is created on the first call, using whatever key and IV are set at that
		/// moment. Later calls return the same object.
		/// </summary>
		public static DesClass getInstance()
		{
			if (DesClassObj == null) {
				DesClassObj = new DesClass();
			}
			return DesClassObj;
		}

		private DesClass()
		{
			encryptor_ = CreateEncryptDESCryptoServiceProvider();
			decryptor_ = CreateDecryptDESCryptoServiceProvider();
		}

		/// <summary>
		/// The rethrow passes key and IV errors from the setters on to the caller, and on through
		/// the constructor and getInstance.
		/// </summary>
		public DESCryptoServiceProvider CreateEncryptDESCryptoServiceProvider()
		{
			DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
			try
			{
				cryptoProvider.Key = bytekey;
				cryptoProvider.IV = byteiv;
			}
			catch (Exception)
			{
				throw;
			}

			return cryptoProvider;
		}

		/// <summary>
		/// This is a separate provider with the same key and IV, so the encryptor and decryptor
		/// never share state.
		/// </summary>
		public DESCryptoServiceProvider CreateDecryptDESCryptoServiceProvider()
		{
			DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
			try
			{
				cryptoProvider.Key = bytekey;
				cryptoProvider.IV = byteiv;
			}
			catch (Exception)
			{
				throw;
			}
			return cryptoProvider;
		}

		#region Encryption related
		/// <summary>
		/// Only the first element with a matching tag name is encrypted. Encryption uses the Alg
		/// argument, not the singleton's providers.
		/// </summary>
		public void Encrypt(System.Xml.XmlDocument Doc, string ElementToEncrypt, string EncryptionElementID, System.Security.Cryptography.DES Alg, string KeyName)
		{
			// Check the arguments.  
			if (Doc == null)
				throw new ArgumentNullException("Doc");
			if (ElementToEncrypt == null)
				throw new ArgumentNullException("ElementToEncrypt");
			if (EncryptionElementID == null)
				throw new ArgumentNullException("EncryptionElementID");
			if (Alg == null)
				throw new ArgumentNullException("Alg");
			if (KeyName == null)
				throw new ArgumentNullException("KeyName");

			/////////////////////////////////////////////////
			// Find the specified element in the XmlDocument
			// object and create a new XmlElemnt object.
			/////////////////////////////////////////////////
			System.Xml.XmlElement elementToEncrypt = Doc.GetElementsByTagName(ElementToEncrypt)[0] as System.Xml.XmlElement;

			// Throw an XmlException if the element was not found.
			if (elementToEncrypt == null)
			{
				throw new System.Xml.XmlException("The specified element was not found");
			}
			try{	
				//////////////////////////////////////////////////
				// Create a new instance of the EncryptedXml class 
				// and use it to encrypt the XmlElement with the 
				// given symmetric key.
				//////////////////////////////////////////////////
				System.Security.Cryptography.Xml.EncryptedXml eXml = new System.Security.Cryptography.Xml.EncryptedXml();

				// Add a key-name mapping.

				// This method can only decrypt documents
				// that present the specified key name.
				eXml.AddKeyNameMapping(KeyName, Alg);

				// Encrypt the element.
				byte[] encryptedElement = eXml.EncryptData(elementToEncrypt, Alg, false);

				/////////////////////////////////////////////////
				// Construct an EncryptedData object and populate
				// it with the desired encrypted data.
				/////////////////////////////////////////////////
				System.Security.Cryptography.Xml.EncryptedData edElement = new System.Security.Cryptography.Xml.EncryptedData();
				// The Element type, together with content=false in EncryptData, means the whole
				// element is encrypted and replaced, tags included.
				edElement.Type = System.Security.Cryptography.Xml.EncryptedXml.XmlEncElementUrl;
				// The method URL must name DES so that the decrypting side picks the matching
				// algorithm.
				string encryptionMethod = System.Security.Cryptography.Xml.EncryptedXml.XmlEncDESUrl;

				// Specify the EncryptionMethod.
				edElement.EncryptionMethod = new System.Security.Cryptography.Xml.EncryptionMethod(encryptionMethod);

				// Add the encrypted element data to the 
				// EncryptedData object.
				edElement.CipherData.CipherValue = encryptedElement;


				/////////////////////////////////////////////////
				// Replace the element from the original XmlDocument
				// object with the EncryptedData element.
				/////////////////////////////////////////////////
				System.Security.Cryptography.Xml.EncryptedXml.ReplaceElement(elementToEncrypt, edElement, false);
			}
			catch (Exception e)
			{
				throw e;
			}


		}

		/// <summary>
		/// Only the first EncryptedData element is decrypted. A document with several of them needs
		/// repeated calls.
		/// </summary>
		public void Decrypt(System.Xml.XmlDocument Doc, System.Security.Cryptography.DES Alg, string KeyName)
		{
			// Check the arguments.  
			if (Doc == null)
				throw new ArgumentNullException("Doc");
			if (Alg == null)
				throw new ArgumentNullException("Alg");
			if (KeyName == null)
				throw new ArgumentNullException("KeyName");

			// Find the EncryptedData element in the XmlDocument.
			try{
				// The lookup matches the element name as written. A prefixed name such as
				// xenc:EncryptedData would not be found, and the method would return without doing
				// anything.
				System.Xml.XmlElement encryptedElement = Doc.GetElementsByTagName("EncryptedData")[0] as System.Xml.XmlElement;
				// If the EncryptedData element was not found, return.
				if (encryptedElement == null)
				{
					// If nothing is encrypted, the document is left unchanged and no error is
					// raised.
					return;
				}

				// Create an EncryptedData object and populate it.
				System.Security.Cryptography.Xml.EncryptedData edElement = new System.Security.Cryptography.Xml.EncryptedData();
				edElement.LoadXml(encryptedElement);

				// Create a new EncryptedXml object.
				System.Security.Cryptography.Xml.EncryptedXml exml = new System.Security.Cryptography.Xml.EncryptedXml();

				// Add a key-name mapping.
				// This method can only decrypt documents
				// that present the specified key name.
				exml.AddKeyNameMapping(KeyName, Alg);

				// Decrypt the element using the symmetric key.
				byte[] rgbOutput = exml.DecryptData(edElement, Alg);

				// Replace the encryptedData element with the plaintext XML element.
				exml.ReplaceData(encryptedElement, rgbOutput);
			}
			catch (Exception e)
			{
				throw e;
			}
		}
		#endregion
	}
}
