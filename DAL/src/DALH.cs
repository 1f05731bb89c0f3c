using System;
using System.Data;

namespace DAL
{
    public static class DALH
    {
        /// <summary>
        /// gibt den Wert des angegebenen Keys im Reader zureuck.
        /// Ist der Wert vom Typ DbNull wird einfach null zurückgegeben.
        /// </summary>
        public static T GetValue<T>(this IDataReader dr, string key)
        {
            // An unknown column name throws here. It is not turned into default(T).
            object o = dr[key];
            if (o == DBNull.Value)
            {
                return default(T);
            }
            // The cast unboxes exactly, so T must match the stored type. For example, an int
            // column read as long throws InvalidCastException.
            return (T)o;
        }

        /// <summary>
        /// Wert der ersten Spalte (DbNull wird null).
        /// </summary>
        public static T GetValue<T>(IDataReader dr)
        {
            return GetValue<T>(dr, 0);
        }

        public static T GetValue<T>(IDataReader dr, int nColumnID)
        {
            object o = dr[nColumnID];
            if (o == DBNull.Value)
            {
                return default(T);
            }
            return (T)o;
        }

        /// <summary>
        /// DBNull becomes String.Empty only when T is string. Other types still get default(T).
        /// </summary>
        public static T GetValueLeerstring<T>(this IDataReader dr, string key)
        {
            object o = dr[key];
            if ((o == DBNull.Value) && (typeof(T) == typeof(string)))
            {
                return (T)(object)String.Empty;
            }
            if (o == DBNull.Value)
            {
                return default(T);
            }
            return (T)o;
        }
        
        /// <summary>
        /// Same as above, but the caller chooses the substitute for a DBNull string.
        /// </summary>
        public static T GetValueLeerstring<T>(IDataReader dr, string key, string strLeerString)
        {
            object o = dr[key];
            if((o == DBNull.Value) && (typeof(T) == typeof(string)))
            {
                return (T)(object)strLeerString;
            }
            if(o == DBNull.Value)
            {
                return default(T);
            }
            return (T)o;
        }

        /// <summary>
        /// liefert die ersten x Zeichen eines Strings zurück
        /// </summary>
        public static string TopChars(this string str, int count)
        {
            // A null input yields "" rather than null.
            if (str == null)
                return "";
            
            // When count is at least the length, the string is returned unchanged. A negative
            // count throws in Substring.
            if (str.Length < count)
                return str;
            else
                return str.Substring(0, count);
        }

        /// <summary>
        /// gibt true wenn der String leer oder null ist
        /// </summary>
        public static bool IsNullOrEmpty(this string str)
        {
            return String.IsNullOrEmpty(str);
        }

    }
}
