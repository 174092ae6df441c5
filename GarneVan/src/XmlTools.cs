using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace GarneVan
{
    /// <summary>
    /// Writes and reads objects as XML with XmlSerializer, either plain or encrypted with AES. The
    /// AES key is the SHA-256 hash of the key string, and an encrypted file starts with its IV.
    /// </summary>
    internal static class XmlTools
    {
        public static void Serialize<T>(string filename, T obj)
        {
            using (FileStream fs = File.Create(filename))
            {
                new XmlSerializer(typeof(T)).Serialize(fs, obj);
            }
        }

        public static T Deserialize<T>(string filename)
        {
            using (FileStream fs = File.OpenRead(filename))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(fs);
            }
        }

        public static void SerializeAndEncrypt<T>(string filename, T obj, string key)
        {
            using (Aes aes = createAes(key))
            using (FileStream fs = File.Create(filename))
            {
                fs.Write(aes.IV, 0, aes.IV.Length);
                using (CryptoStream cs = new CryptoStream(fs, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    new XmlSerializer(typeof(T)).Serialize(cs, obj);
                }
            }
        }

        /// <summary>
        /// A wrong key or a file that was not encrypted throws, mostly a CryptographicException.
        /// </summary>
        public static T DeserializeAndDecrypt<T>(string filename, string key)
        {
            using (Aes aes = createAes(key))
            using (FileStream fs = File.OpenRead(filename))
            {
                byte[] iv = new byte[aes.IV.Length];
                fs.Read(iv, 0, iv.Length);
                aes.IV = iv;
                using (CryptoStream cs = new CryptoStream(fs, aes.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(cs);
                }
            }
        }

        private static Aes createAes(string key)
        {
            Aes aes = Aes.Create();
            using (SHA256 sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
            }
            return aes;
        }
    }
}
