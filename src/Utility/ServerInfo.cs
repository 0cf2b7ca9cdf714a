/*
 * Serializable server entry that keeps its password only as AES-encrypted bytes. The Password
 * property encrypts on set and decrypts on get, using the key and IV from Constants. It is
 * excluded from XML serialization, so only EncryptedPassword is written out. A one-byte array
 * stands for an empty password. ToString returns the server name.
 */
using System.Data.SqlClient;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace SQLPermissionsExtractor.Utility
{
    public class ServerInfo
    {
        public string ServerName;

        public AuthenticationTypeEnum AuthenticationType;

        public string UserName;

        /// <summary>
        /// Holds either ciphertext or the one-byte marker for no password. AES output comes in
        /// 16-byte blocks, so ciphertext is never one byte long and cannot be mistaken for the
        /// marker.
        /// </summary>
        public byte[] EncryptedPassword;

        [XmlIgnore]
        public string Password
        { 
            get
            {
                // Reading requires EncryptedPassword to be set, either by the setter or by
                // deserialization. A one-byte array reads back as an empty string.
                if (EncryptedPassword.Length != 1)
                    return Decrypt(EncryptedPassword);
                else
                    return string.Empty;
            }
            set
            {
                // Both null and "" store the one-byte marker, so both read back as an empty
                // string.
                if (string.IsNullOrEmpty(value))
                    EncryptedPassword = new byte[1];
                else
                    EncryptedPassword = Encrypt(value);
            }
        }

        /// <summary>
        /// Parameterless constructor, which XmlSerializer needs in order to create instances.
        /// </summary>
        public ServerInfo()
        {
        }

        public ServerInfo(string serverName, AuthenticationTypeEnum authenticationType, string userName, string password)
        {
            this.ServerName = serverName;
            this.AuthenticationType = authenticationType;
            this.UserName = userName;
            // Assigns through the property setter, so the password is encrypted at construction.
            this.Password = password;
        }

        private byte[] Encrypt(string ClearText)
        {
            byte[] encryptedBytes;
            using (AesCryptoServiceProvider crypto = new AesCryptoServiceProvider())
            {
                // ASCII encoding gives one byte per character, so the key and IV lengths equal
                // their string lengths.
                crypto.Key = Encoding.ASCII.GetBytes(Constants.EncryptionKey);
                crypto.IV = Encoding.ASCII.GetBytes(Constants.InitializationVector);
                var encryptor = crypto.CreateEncryptor(crypto.Key, crypto.IV);

                using (var memoryStream = new MemoryStream())
                {
                    using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        // Disposing the writer flushes it and closes the CryptoStream, which
                        // writes the final padded block. That is why ToArray is called only after
                        // this block ends.
                        using (var writer = new StreamWriter(cryptoStream))
                        {
                            writer.Write(ClearText);
                        }
                        encryptedBytes = memoryStream.ToArray();
                    }
                }
            }
            return encryptedBytes;
        }

        private string Decrypt(byte[] CipherText)
        {
            string plainText = string.Empty;
            using (AesCryptoServiceProvider crypto = new AesCryptoServiceProvider())
            {
                crypto.Key = Encoding.ASCII.GetBytes(Constants.EncryptionKey);
                crypto.IV = Encoding.ASCII.GetBytes(Constants.InitializationVector);
                var decryptor = crypto.CreateDecryptor(crypto.Key, crypto.IV);

                using (var memoryStream = new MemoryStream(CipherText))
                {
                    using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (var reader = new StreamReader(cryptoStream))
                        {
                            // Decoding uses StreamReader's default UTF-8, matching StreamWriter's
                            // default. Wrong key material or altered bytes raise a
                            // CryptographicException that reaches the caller of Password.
                            plainText = reader.ReadToEnd();
                        }
                    }
                }
            }
            return plainText;
        }

        public override string ToString()
        {
            // Returns only the server name, leaving out the authentication type and user.
            return this.ServerName;
        }
    }
}
