/*
 * Encrypts stored passwords with Rijndael at a 256-bit key, which is AES, and provides a
 * disposable scope that switches the thread's culture. encrypt and decrypt share create and
 * transform, so a given key text always yields the same key and IV, and decrypt reverses encrypt.
 * Text is turned into UTF-16 bytes before encryption.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace SiteMonitorE.Common
{
    /// <summary>
    /// Symmetric encryption of the stored site and email passwords: AES with a key derived from
    /// the given key text, as base64.
    /// </summary>
    public static class EncDec
    {
        /// <summary>
        /// Changing the salt, the iteration count or the byte counts below changes every derived
        /// key, so values stored earlier would no longer decrypt.
        /// </summary>
        static readonly byte[] salt = Encoding.ASCII.GetBytes("SiteMonitorE.EncDec");

        private static SymmetricAlgorithm create(string key)
        {
            Rijndael alg = Rijndael.Create();
            using (Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(key, salt, 1000))
            {
                // Key takes the first 32 derived bytes and IV the next 16 of the same PBKDF2
                // stream, so swapping these two calls changes both.
                alg.Key = pdb.GetBytes(32);
                alg.IV = pdb.GetBytes(16);
            }
            return alg;
        }

        private static byte[] transform(byte[] data, ICryptoTransform t)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The CryptoStream is disposed before ToArray so that its final padded block is
                // flushed into ms; reading ms inside that using would lose the last block.
                using (CryptoStream cs = new CryptoStream(ms, t, CryptoStreamMode.Write))
                    cs.Write(data, 0, data.Length);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Example: "ab" is 4 UTF-16 bytes, padded to one 16-byte block, which gives 24 base64
        /// characters.
        /// </summary>
        public static string encrypt(string text, string key)
        {
            using (SymmetricAlgorithm alg = create(key))
                return Convert.ToBase64String(transform(Encoding.Unicode.GetBytes(text), alg.CreateEncryptor()));
        }

        /// <summary>
        /// Text that is not base64 throws FormatException, and a wrong key normally fails on
        /// padding with CryptographicException.
        /// </summary>
        public static string decrypt(string text, string key)
        {
            using (SymmetricAlgorithm alg = create(key))
                return Encoding.Unicode.GetString(transform(Convert.FromBase64String(text), alg.CreateDecryptor()));
        }
    }

    /// <summary>
    /// Sets the thread's culture until disposed; a blank culture leaves it unchanged.
    /// </summary>
    public sealed class SwapCulture : IDisposable
    {
        readonly CultureInfo previous;
        readonly CultureInfo previousUI;

        private SwapCulture(string culture)
        {
            previous = Thread.CurrentThread.CurrentCulture;
            previousUI = Thread.CurrentThread.CurrentUICulture;
            // The previous cultures are recorded even for a blank name, so Dispose always has
            // something to restore; an unknown name throws from CultureInfo before anything
            // changes.
            if (!string.IsNullOrWhiteSpace(culture))
            {
                CultureInfo ci = new CultureInfo(culture);
                Thread.CurrentThread.CurrentCulture = ci;
                Thread.CurrentThread.CurrentUICulture = ci;
            }
        }

        public static SwapCulture Swap(string culture)
        {
            return new SwapCulture(culture);
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = previous;
            Thread.CurrentThread.CurrentUICulture = previousUI;
        }
    }
}
