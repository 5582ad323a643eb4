/*
 * Offers string helpers for parsing key/value text lines, and a reversible transform where Encrypt
 * and Decrypt share the private Xor step with a fixed repeating key.
 */
using System;
using System.Text;

namespace LanleTra.Extensions
{
    public static class StringExtensions
    {
        // Key for the client's version file
        private static readonly byte[] Key = Encoding.UTF8.GetBytes("LanleTraVersionKey");

        // Comment lines (#) and blank lines don't start with a letter
        public static bool StartsWithLetter(this string text)
        {
            // An empty string yields false without being indexed.
            return text.Length > 0 && char.IsLetter(text[0]);
        }

        public static string StripQuotes(this string text)
        {
            return text.Replace("\"", "");
        }

        // Splits "KEY VALUE" and "KEY=VALUE" into their fields
        public static string[] SplitAny(this string text)
        {
            // Removing empty entries keeps runs of separators from making blank fields, so "A = 1"
            // gives ["A", "1"].
            return text.Split(new[] { ' ', '\t', '=' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static string Encrypt(this string text)
        {
            return Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(text)));
        }

        public static string Decrypt(this string text)
        {
            return Encoding.UTF8.GetString(Xor(Convert.FromBase64String(text)));
        }

        private static byte[] Xor(byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                // XOR is its own inverse, so the same cycling key undoes Encrypt; the array is
                // changed in place.
                data[i] ^= Key[i % Key.Length];
            }
            return data;
        }
    }
}
