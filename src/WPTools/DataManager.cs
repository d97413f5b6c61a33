/*
 * Encrypts and decrypts short strings, used here to keep the directory password in the registry:
 * FixSettings turns text into Base64 Triple DES output and RepairValue reverses it. Both build the
 * transform from the same fixed ASCII key in the same way, so the two must change together or
 * stored values stop decoding.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;

namespace WPTools
{
    public class DataManager
    {
        public string FixSettings(string sValue)
        {

            TripleDESCryptoServiceProvider oProvider = new TripleDESCryptoServiceProvider();
            oProvider.Key = System.Text.Encoding.ASCII.GetBytes("REPLACE_WITH_24_CHAR_KEY");

            MemoryStream oMemory = new MemoryStream();
            CryptoStream oStream = new CryptoStream(oMemory,
                oProvider.CreateEncryptor(oProvider.Key, oProvider.Key),
                CryptoStreamMode.Write);

            StreamWriter oWriter = new StreamWriter(oStream);
            oWriter.Write(sValue);
            oWriter.Flush();
            // Writes the final padded block; without it the last bytes of the cipher text would
            // never reach the memory stream.
            oStream.FlushFinalBlock();
            oWriter.Flush();

            // GetBuffer can return unused capacity past the data, so only Length bytes are
            // encoded.
            return Convert.ToBase64String(oMemory.GetBuffer(), 0, (int)oMemory.Length);
        }

        public string RepairValue(string sValue)
        {

            // An empty string is passed straight back, since there is no cipher text to decode.
            if (sValue == "")
                return sValue;

            TripleDESCryptoServiceProvider oProvider = new TripleDESCryptoServiceProvider();
            oProvider.Key = System.Text.Encoding.ASCII.GetBytes("REPLACE_WITH_24_CHAR_KEY");



            MemoryStream oMemory = new MemoryStream(Convert.FromBase64String(sValue));
            CryptoStream oStream = new CryptoStream(oMemory,
                oProvider.CreateDecryptor(oProvider.Key, oProvider.Key),
                CryptoStreamMode.Read);

            StreamReader oReader = new StreamReader(oStream);
            // Bad Base64 throws FormatException, and cipher text made with another key fails with
            // a CryptographicException.
            return oReader.ReadToEnd();
        }
    }
}
