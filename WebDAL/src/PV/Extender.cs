/*
 * Extension methods that turn the text lines of a data service file into typed values.
 * ReadLineSplit reads one line and splits it into a two-digit field id and the rest of the line.
 * The parse methods then convert those values. Each failure is rethrown as PVException with a
 * message that carries the line number passed in by the caller. The caller keeps that line counter
 * and passes it by ref to ReadLineSplit.
 */
using System;
using System.IO;

namespace WebDAL.PV
{
    public static class Extender
    {
        /// <summary>
        /// The counter is advanced only after a successful read, so an error message names the line
        /// that failed. At end of stream ReadLine yields null, and the Substring call then lands in
        /// the general parse-error catch. Example: "0312345  " gives id 3 and value "12345".
        /// </summary>
        public static string ReadLineSplit(this StreamReader stream, out short id, out string value, ref int lineNr)
        {
            String line;
            try
            {
                line = stream.ReadLine();
                // A line shorter than two characters, or one with a non-numeric prefix, ends in
                // the parse-error message.
                id = short.Parse(line.Substring(0, 2));
                value = line.Substring(2).TrimEnd();
            }
            catch (IOException) { throw new PVException("[Datendienst] IO-Error in Zeile " + lineNr.ToString()); }
            catch (OutOfMemoryException) { throw new PVException("[Datendienst] OutOfMemoryException in Zeile " + lineNr.ToString()); }
            catch (Exception) { throw new PVException("[Datendienst] Fehler beim Parsen der Zeile " + lineNr.ToString()); }
            lineNr++;
            return line;
        }

        /// <summary>
        /// Expects yyyyMMdd and rebuilds it as yyyy-MM-dd for DateTime.Parse; characters after the
        /// eighth are ignored. A blank or whitespace-only value returns null instead of failing.
        /// </summary>
        public static DateTime? ParseDateTime(this string value, long line)
        {
            try {
                if (String.IsNullOrWhiteSpace(value))
                    return null;
                return DateTime.Parse(value.Substring(0, 4) + "-" + value.Substring(4, 2) + "-" + value.Substring(6, 2));
            }
            catch (Exception) { throw new PVException("[Datendienst] Der Wert in Zeile " + line.ToString() + " (" + value + ") konnte nicht in ein Datum umgewandelt werden"); }
        }

        public static int ParseInt(this string value, long line)
        {
            // Int32.Parse follows the current culture; any failure, including overflow, becomes a
            // PVException.
            try { return Int32.Parse(value); }
            catch (Exception) { throw new PVException("[Datendienst] Der Wert in Zeile " + line.ToString() + " (" + value + ") konnte nicht in ein Integer umgewandelt werden"); }
        }

        public static Boolean ParseBool(this string value, long line)
        {
            // Only the exact strings "0" and "1" are accepted, with no trimming.
            if (value == "0")
                return false;
            else if (value == "1")
                return true;
            throw new PVException("[Datendienst] Der Wert in Zeile " + line.ToString() + " (" + value + ") konnte nicht in ein Boolean (0/1) umgewandelt werden");
        }

        public static DatenTyp ParseDatenTyp(this string value, long line)
        {
            // Matching ignores case, and Enum.Parse also accepts a numeric string as the
            // underlying value.
            try { return (DatenTyp) Enum.Parse(typeof(DatenTyp), value, true); }
            catch { throw new PVException("[Datendienst] Der Wert in Zeile " + line.ToString() + " (" + value + ") konnte nicht in DatenTyp umgewandelt werden");  }
        }

        /// <summary>
        /// Converts a value into an object for a database column, chosen by datenTyp.
        /// </summary>
        public static object ParseDB(this string value, DatenTyp datenTyp, Boolean nullable, long line)
        {
            object ret;

            // Only null or "" counts as empty here. A whitespace-only value goes on to conversion.
            if (String.IsNullOrEmpty(value))
            {
                if (nullable)
                    return DBNull.Value;
                throw new PVException("[Datendienst] Der Wert in Zeile " + line.ToString() + " darf nicht leer (NULL) sein");
            }
                

            switch (datenTyp)
            {
                case DatenTyp.AN3:
                    return value;
                case DatenTyp.DT8:
                    try
                    {
                        DateTime ddt = DateTime.Parse(value.Substring(0, 4) + "-" + value.Substring(4, 2) + "-" + value.Substring(6, 2));
                        // Returns the date as a short date string in the current culture, not as a
                        // DateTime.
                        ret = ddt.ToShortDateString();
                    }
                    catch { throw new PVException("[Datendienst] Der Wert in Zeile " + line.ToString() + " konnte nicht in Date umgewandelt werden"); }
                    break;
                case DatenTyp.FLA:
                    // "0" and "00" both parse to 0 and give false; a number such as 2 ends in the
                    // PVException below.
                    int i = int.Parse(value);
                    if (i == 0)
                        return false;
                    else if (i == 1)
                        return true;
                    throw new PVException("[Datendienst] Der Wert in Zeile " + line.ToString() + " konnte nicht in Boolean umgewandelt werden");
                case DatenTyp.MPG:
                    try { ret = decimal.Parse(value); }
                    catch { throw new PVException("[Datendienst] Der Wert in Zeile " + line.ToString() + " konnte nicht in Decimal umgewandelt werden"); }
                    break;
                case DatenTyp.NU1:
                    // NU1 and PZN both convert to Int32.
                    try { ret = Int32.Parse(value); }
                    catch { throw new PVException("[Datendienst] Der Wert in Zeile " + line.ToString() + " konnte nicht in Int32 umgewandelt werden"); }
                    break;
                case DatenTyp.PZN:
                    try { ret = Int32.Parse(value); }
                    catch { throw new PVException("[Datendienst] Der Wert in Zeile " + line.ToString() + " konnte nicht in Int32 umgewandelt werden"); }
                    break;
                // Any DatenTyp value added later fails here until it gets its own case.
                default:
                    throw new PVException("[Datendienst] Die Konvertierung für den Datentyp " + datenTyp.ToString() + " wurde nicht implementiert");
            }

            return ret;
        }
    }
}
