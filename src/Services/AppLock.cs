/*
 * Checks an entered password against a stored SHA-256 hex digest. Null or empty input fails at
 * once; other input is normalized, hashed as UTF-8, formatted as lowercase hex and compared
 * ordinally with the stored value.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace VELNENEX.WinWizard.Services
{
    public static class AppLock
    {
        const string PasswordSha256 = "75bb2e055d976df8f9e42e62ed6431cdf28bd31df080ad634c8ee439d08ce90c";
        public const int MaxAttempts = 5;

        public static bool Check(string password)
        {
            if (string.IsNullOrEmpty(password)) return false;
            byte[] hash;
            using (var sha = SHA256.Create())
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Normalize(password)));
            string hex = string.Concat(System.Linq.Enumerable.Select(hash, b => b.ToString("x2")));
            return string.Equals(hex, PasswordSha256, StringComparison.Ordinal);
        }

        public static string Normalize(string password)
        {
            // Trims, replaces one specific character with 'O', then uppercases invariantly, so "
            // abc " is hashed as "ABC". Null input throws here, and Check guards against that.
            return password.Trim().Replace('\u05DD', 'O').ToUpperInvariant();
        }
    }
}
