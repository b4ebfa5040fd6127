/*
 * Produces random salts and salted SHA-256 hashes of PINs, checks entered PINs against either a
 * salted hash or a plain stored PIN, and escapes text for JSON string literals. VerifyPin calls
 * HashPin, so a stored hash matches only if HashPin made it with the same salt. An empty salt
 * switches verification to direct comparison.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace AlteDex.Services
{
    public static class SecurityService
    {
        /// <summary>
        /// size is a byte count, and the Base64 output is longer; for example, the default 16 bytes
        /// give a 24-character string.
        /// </summary>
        public static string GenerateSalt(int size = 16)
        {
            var buff = new byte[size];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(buff);
            }
            return Convert.ToBase64String(buff);
        }

        public static string HashPin(string pin, string salt)
        {
            if (string.IsNullOrEmpty(pin)) return "";
            if (string.IsNullOrEmpty(salt)) salt = "";

            using (var sha = new SHA256Managed())
            {
                // The hashed input is the salt, a colon, then the PIN in UTF-8. The 32-byte digest
                // becomes 64 lowercase hex characters.
                byte[] bytes = Encoding.UTF8.GetBytes(salt + ":" + pin);
                byte[] hash = sha.ComputeHash(bytes);
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                for (int i = 0; i < hash.Length; i++)
                {
                    sb.Append(hash[i].ToString("x2"));
                }
                return sb.ToString();
            }
        }

        public static bool VerifyPin(string inputPin, string storedHashOrPin, string storedSalt)
        {
            if (string.IsNullOrEmpty(inputPin) || string.IsNullOrEmpty(storedHashOrPin)) return false;

            if (string.IsNullOrEmpty(storedSalt))
            {
                return inputPin == storedHashOrPin;
            }

            string inputHash = HashPin(inputPin, storedSalt);
            // The comparison ignores case, so a stored hash in uppercase hex still matches.
            return string.Equals(inputHash, storedHashOrPin, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsLegacyPlaintextPin(string pin)
        {
            if (string.IsNullOrEmpty(pin)) return false;
            // Anything longer than eight characters, or containing a non-digit, is not treated as
            // a plain PIN.
            if (pin.Length > 8) return false; // SHA256 hex is 64 chars

            for (int i = 0; i < pin.Length; i++)
            {
                if (!char.IsDigit(pin[i])) return false;
            }
            return true;
        }

        public static string EscapeJson(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            StringBuilder sb = new StringBuilder(s.Length + 4);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ')
                        {
                            sb.AppendFormat("\\u{0:x4}", (int)c);
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
