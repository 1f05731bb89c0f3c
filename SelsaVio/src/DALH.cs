/*
 * Small shared helpers. They read SqlDataReader columns with DBNull mapped to defaults, add string
 * extensions, build an iterated salted MD5 hex hash and serialize an XmlDocument to a string.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Security.Cryptography;
using System.Xml;
using System.IO;

namespace SelsaVio
{
    public static class DALH
    {
        //MSG: exclude from debugging
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        public static T GetValue<T>(SqlDataReader dr, string key)
        {
            // The column is looked up by name. The cast that follows is an unboxing, so T must
            // match the stored type exactly; an int column read as long throws
            // InvalidCastException.
            object ret = dr[key];

            if (ret == DBNull.Value)
                return default(T);
            else
                return (T)ret;
        }
        /// <summary>
        /// Gibt leeren String zurück wenn das Feld null ist, besonders für grids hilfreich
        /// </summary>
        [System.Diagnostics.DebuggerStepThroughAttribute()]
        public static T GetValueLeerstring<T>(SqlDataReader dr, string key)
        {
            object ret = dr[key];

            // Only string gets "" for DBNull. Every other T still gets default(T), for example 0
            // for int.
            if (ret == DBNull.Value && typeof(T) == typeof(string))
                return (T)(object)string.Empty;

            if (ret == DBNull.Value)
                return default(T);
            else
                return (T)ret;
        }

        /// <summary>
        /// Null gives "" and a shorter string comes back unchanged, for example ("Gutschein", 3)
        /// gives "Gut" and ("ab", 3) gives "ab".
        /// </summary>
        public static string TopChars(this string str, int count)
        {
            if (str == null)
            {
                return "";
            }
            if (str.Length < count)
            {
                return str;
            }
            return str.Substring(0, count);
        }
        public static bool IsNullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }
        /// <summary>
        /// Runs 20 rounds. Each round hashes the original content plus the previous digest, with
        /// the round index prefixed to the salt ("0"+salt up to "19"+salt). The result joins the
        /// last two 32-character digests into 64 hex characters.
        /// </summary>
        public static string GenerateHash(string content, string salt)
        {
            string s = content;
            string diff = content;
            string last = "";
            for (int i = 0; i < 20; i++)
            {
                last = diff;
                diff = CalcSalted(s + diff, i + salt);
            }
            return last + diff;
        }
        private static string CalcSalted(string content, string salt)
        {
            MD5CryptoServiceProvider cryptoProvider = new MD5CryptoServiceProvider();
            // Non-ASCII characters in salt or content are encoded as '?' by ASCII encoding, so
            // such inputs can collide.
            byte[] saltbytes = Encoding.ASCII.GetBytes(salt + content + "HASH_PEPPER_PLACEHOLDER");
            byte[] result = cryptoProvider.ComputeHash(saltbytes);
            StringBuilder strBuilder = new StringBuilder(result.Length);
            for (int i = 0; i < result.Length; i++)
            {
                // "X2" gives two uppercase hex digits per byte, 32 characters for the 16-byte MD5
                // result.
                strBuilder.Append(result[i].ToString("X2"));
            }
            return strBuilder.ToString();
        }

        public static string GetXmlText(XmlDocument xmlDoc)
        {
            string s = "";

            using (StringWriter sw = new StringWriter())
            {
                using (XmlWriter xw = XmlWriter.Create(sw))
                {
                    xmlDoc.WriteTo(xw);
                    // The writer is flushed before the StringWriter's buffer is read. Otherwise
                    // buffered output would be missing from the returned text.
                    xw.Flush();

                    s = sw.GetStringBuilder().ToString();
                }
            }

            return s;
        }
    }

}
