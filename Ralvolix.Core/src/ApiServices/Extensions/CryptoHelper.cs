/*
 * Turns identifiers into SHA-1 hex digests: NormalizeId first sends email-like strings through
 * NormaliseEmail, which rewrites the domain into ASCII form, so one address typed with a Unicode
 * or an ASCII domain gives one digest.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Ralvolix.Core.ApiServices.Extensions
{
    public static class CryptoHelper
    {
        /// <summary>
        /// SHA1 has value.
        /// </summary>
        public static string HashWithSHA1(string value)
        {
            using (var sHA1Managed = new SHA1Managed())
            {
                // Hashes the UTF-8 bytes, so the digest depends on exact case and spacing; a null
                // value throws before hashing.
                var hash = sHA1Managed.ComputeHash(Encoding.UTF8.GetBytes(value));
                var stringBuilder = new StringBuilder(hash.Length * 2);

                foreach (byte b in hash)
                {
                    // Two lowercase hex digits per byte; SHA-1's 20 bytes give a 40-character
                    // string, matching the preset builder capacity.
                    stringBuilder.Append(b.ToString("x2"));
                }

                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Normalisations the of identifier.
        /// </summary>
        public static string NormalizeId(string identifier)
        {
            // Any '@' marks an email and only then is the domain normalised; a null identifier
            // throws here.
            return identifier.Contains('@')
                ? HashWithSHA1(NormaliseEmail(identifier))
                : HashWithSHA1(identifier);
        }

        public static string NormaliseEmail(string email)
        {
            // The string must contain '@' or parts[1] throws IndexOutOfRangeException; the local
            // part is kept unchanged, case included.
            var parts = email.Split('@');
            var address = parts[0];
            var domain = parts[1];
            var mapping = new IdnMapping();
            var encodedDomain = mapping.GetAscii(domain); // converts non ASCII characters into ASCII
            var encodedEmail = address + "@" + encodedDomain;
            return encodedEmail;
        }
    }
}
