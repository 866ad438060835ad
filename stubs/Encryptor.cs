// Stand-in for the maker's EncServiceProvider library, which can't be had here. A settings file
// for it is a 16-byte IV followed by the settings XML (UTF-8) encrypted with AES-256-CBC and PKCS7
// padding under KEY, for example:
//   (printf "$(echo $IV | sed 's/../\\x&/g')"; openssl enc -aes-256-cbc -K $KEY -iv $IV -in settings.xml) > fcv.dat
// with KEY the hex below and IV any 32 hex digits.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace EncServiceProvider
{
    public class Encryptor
    {
        const string KEY = "8d8cdc94984a86e97da6e1998989a50828b2c9385ec1cc26dec88170d13ea802";

        /// <summary>
        /// Returns the settings XML held in the encrypted file.
        /// </summary>
        public string Decrypt(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            byte[] key = new byte[KEY.Length / 2];
            for (int i = 0; i < key.Length; i++)
            {
                key[i] = Convert.ToByte(KEY.Substring(2 * i, 2), 16);
            }
            byte[] iv = new byte[16];
            Array.Copy(data, iv, iv.Length);
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
            {
                byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                return Encoding.UTF8.GetString(plain);
            }
        }
    }
}
