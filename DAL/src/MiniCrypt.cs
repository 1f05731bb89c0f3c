/*
 * Reversible character scrambling: EncodeString XORs each character with a key derived from its
 * position and writes the result as two hex digits, each XORed with a fixed letter. DecodeString
 * reverses those steps two characters at a time. TestString throws unless an encoded and plain
 * pair round-trips in both directions.
 */
using System;

namespace DAL
{
	public class MiniCrypt
	{
		//Encodierung der Strings
		public static string EncodeString(string encode)
		{
			string copy = "";                
			for (int i = 0; i < encode.Length; i++)
			{
				// For position 0 the key is (0 + 128) ^ 116 = 244; the position wraps every 128
				// characters.
				Char keyChar = (Char)((i % 128 + 128) ^ 116);
				if (encode[i] > byte.MaxValue)
				{
					throw new Exception(String.Format("Keine Unicodezeichen für Minicrypt verwenden (Zeichen: {0}!", i));
				}
				String Hex = (encode[i] ^ keyChar).ToString("X2");
				copy = copy + ((char)(Hex[0] ^ 'a')).ToString();
				copy = copy + ((char)(Hex[1] ^ 'i')).ToString(); 
			}
			return copy;
		}

		public static void TestString(string hint, string encoded, string original)
		{
			if (encoded == null || original == null || DecodeString(encoded).Equals(original) == false || encoded.Equals(EncodeString(original)) == false)
			{
				throw new Exception(String.Format("Für den Wert {0} passt der kodierte String '{1}' nicht zur Vorlage '{2}'! Der korrekt kodierte String müsste '{3}' lauten",
					hint, encoded, original, EncodeString(original)));
			}
		}

		//Decodierung der strings
		public static string DecodeString(string decode)
		{
			string copy = "";
			// A trailing odd character is skipped.
			for (int i = 0; i < decode.Length - 1; i = i + 2)
			{
				Char keyChar = (Char)(((i / 2) % 128 + 128) ^ 116);
				int a = int.Parse(((char)(decode[i] ^ 'a')).ToString() + ((char)(decode[i + 1] ^ 'i')).ToString(), System.Globalization.NumberStyles.HexNumber);
				int result = a ^ keyChar;
				if (result <= byte.MaxValue) copy = copy + ((char)result).ToString();
				else return null;
			}
			return copy;
		}
	}	
}
