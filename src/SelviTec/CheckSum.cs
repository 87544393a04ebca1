/*
 * Computes the MD5 digest of a file's bytes and returns it as a lowercase hex string, 32
 * characters long.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SelviTec
{
    public static class CheckSum
    {
        public static string GetMD5HashFromFile(string fileName)
        {

            FileStream file = new FileStream(fileName, FileMode.Open);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(file);
            file.Close();

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                // The format x2 writes each byte as two lowercase digits, so 0x0A becomes 0a.
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
