/*
 * Static digit-to-letter substitution over a ten-character key. Encrypt replaces each digit d with
 * the key character at index d and drops every non-digit character. Decrypt maps each character
 * back to its key index.
 */
using System;
using System.Text;

// Module Functions
namespace LansaLor
{
	namespace VBCode
	{
        class VBCode
        {
            private const String _CIPHERKEY = "0BCDFGHPQR";

            static public string Encrypt(string text)
            {
                StringBuilder result = new StringBuilder();

                foreach (char character in text)
                    if (Char.IsDigit(character))
                        result.Append(_CIPHERKEY[Convert.ToInt32(character.ToString())].ToString());

                return (result.ToString());
            }

            static public string Decrypt(string text)
            {
                StringBuilder result = new StringBuilder();

                foreach (char character in text)
                    result.Append(_CIPHERKEY.IndexOf(character).ToString());

                return (result.ToString());
            }
        }
	}
}
