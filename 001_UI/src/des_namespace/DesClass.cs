using System;
using System.Text;
using System.Security;
using System.Security.Permissions;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;

namespace des_namespace 
{
    /// <summary>
    /// Single shared instance holding one DES provider for encrypting and one for decrypting. Both
    /// are built from the key and IV stored by initKeyInfo.
    /// </summary>
    class DesClass
    {
        /// <summary>
        /// Must run before the first getInstance, because the constructor reads bytekey and byteiv.
        /// Later calls assign new arrays, so providers built earlier keep the old key and IV.
        /// </summary>
        public static void initKeyInfo(string key, string iv)
        {
            bytekey = System.Text.Encoding.ASCII.GetBytes(key);
            byteiv = System.Text.Encoding.ASCII.GetBytes(iv);
        }

        public static DesClass DesClassObj;

        public static DesClass getInstance()
        {
            if (DesClassObj == null)
            {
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
        /// encryptor and decryptor are separate provider objects that share the same key and IV.
        /// </summary>
        public DESCryptoServiceProvider encryptor
        {
            get
            {
                return encryptor_;
            }
        }
        public DESCryptoServiceProvider decryptor
        {
            get
            {
                return decryptor_;
            }
        }

        public DESCryptoServiceProvider CreateEncryptDESCryptoServiceProvider()
        {

            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();

            try
            {
                // DES requires an 8-byte key and IV, so key and iv must each be 8 ASCII
                // characters. Another length, or null because initKeyInfo never ran, throws here
                // and the exception leaves getInstance.
                cryptoProvider.Key = bytekey;
                cryptoProvider.IV = byteiv;
            }
            catch (Exception)
            {
                throw;
            }
            return cryptoProvider;
        }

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

        /// <summary>
        /// Encrypts in place the first element whose tag is ElementToEncrypt. Later elements with
        /// the same name stay plain. The replacement EncryptedData carries only the algorithm and
        /// the cipher value; KeyName is not written into the document.
        /// </summary>
        public void Encrypt(XmlDocument Doc, 
                            string ElementToEncrypt,
                            string EncryptionElementID,
                            DES Alg,
                            string KeyName)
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

            // Find the element by name.

            XmlElement elementToEncrypt = Doc.GetElementsByTagName(ElementToEncrypt)[0]
                                                                    as XmlElement;

            // Throw an XmlException if the element was not found.
            if (elementToEncrypt == null)
            {
                throw new XmlException("The specified element was not found");
            }

            try
            {
                //////////////////////////////////////////////////
                // Encrypt the element using the symmetric key.
                //////////////////////////////////////////////////
                EncryptedXml eXml = new EncryptedXml();
                // Add a key-name mapping.
                //
                // This method can only decrypt documents
                // that present the specified key name.
                eXml.AddKeyNameMapping(KeyName, Alg);

                // A false content flag encrypts the whole element, tag included, not just its
                // children.
                byte[] encryptedElement = eXml.EncryptData(elementToEncrypt, Alg, false);

                //////////////////////////////////////////////////
                // Construct an EncryptedData object and populate
                // it with the desired encryption information.
                //////////////////////////////////////////////////

                EncryptedData edElement = new EncryptedData();

                // The Element type marks the cipher text as a whole element, which matches the
                // false flag passed to EncryptData and ReplaceElement.
                edElement.Type = EncryptedXml.XmlEncElementUrl;

                // Create an EncryptionMethod element so that the
                // receiver knows which algorithm to use for decryption.
                // Determine what kind of algorithm is being used and
                // supply the appropriate URL to the EncryptionMethod element.
                string encryptionMethod = null;

                // Alg is typed DES and was checked non-null above, so this branch always holds.
                if (Alg is DES)
                {
                    encryptionMethod = EncryptedXml.XmlEncDESUrl;
                }
                else
                {
                    throw new CryptographicException("The specified algorithm is not supported for XML Encryption.");
                }

                edElement.EncryptionMethod = new EncryptionMethod(encryptionMethod);

                // Add the encrypted element data to the
                // EncryptedData object.
                edElement.CipherData.CipherValue = encryptedElement;

                ////////////////////////////////////////////////////
                // Replace the element from the original XmlDocument
                // object with the EncryptedData element.
                ////////////////////////////////////////////////////
                EncryptedXml.ReplaceElement(elementToEncrypt, edElement, false);
            }
            catch (Exception e)
            {
                // re-throw the exception.
                throw e;
            }

        }

        /// <summary>
        /// Decrypts only the first EncryptedData element. A document without one is returned
        /// unchanged and no error is raised.
        /// </summary>
        public void Decrypt(XmlDocument Doc, DES Alg, String KeyName)
        {
            // Check the arguments.  
            if (Doc == null)
                throw new ArgumentNullException("Doc");
            if (Alg == null)
                throw new ArgumentNullException("Alg");
            if (KeyName == null)
                throw new ArgumentNullException("KeyName");

            try
            {
                // Find the EncryptedData element in the XmlDocument.
                XmlElement encryptedElement = Doc.GetElementsByTagName("EncryptedData")[0] as XmlElement;

                // If the EncryptedData element was not found, return
                if (encryptedElement == null)
                {
                   return;
                }


                ////////////////////////////////////////////////
                // Create an EncryptedData object and populate
                // it using the document.
                ////////////////////////////////////////////////

                EncryptedData edElement = new EncryptedData();
                edElement.LoadXml(encryptedElement);

                ///////////////////////////////////////////////
                // Decrypt the element using the symmetric key.
                ///////////////////////////////////////////////

                // Add a key-name mapping.
                // This method can only decrypt documents
                // that present the specified key name.

                EncryptedXml exml = new EncryptedXml();
                // Decryption needs the same key and IV that were used to encrypt. With different
                // ones the DES padding check normally fails, and a CryptographicException reaches
                // the caller.
                exml.AddKeyNameMapping(KeyName, Alg);

                // Decrypt the element.
                byte[] rgbOutput = exml.DecryptData(edElement, Alg);

                ///////////////////////////////////////////////
                // Replace the encryptedData element with the
                // plaintext xml element.
                //////////////////////////////////////////////

                exml.ReplaceData(encryptedElement, rgbOutput);
            }
            catch (Exception e)
            {
                // re-throw the exception.
                throw e;
            }

        }


        private DESCryptoServiceProvider encryptor_;
        private DESCryptoServiceProvider decryptor_;
        private static byte[] bytekey;
        private static byte[] byteiv;
    }
}
