/*
 * Encrypts and decrypts with AES using 256-bit keys, 128-bit blocks and PKCS7 padding. The ECB
 * pair takes a raw key. The CBC pair derives key and IV from a password and salt. All four public
 * methods go through Ausfuehren, which passes the data once through a CryptoStream and returns the
 * bytes it produces.
 */
using System.IO;
using System.Security.Cryptography;

namespace Registrierkassa.Signatur
{
    public class AES256
    {
        public byte[] AES_Encrypt_ECB(byte[] daten, byte[] key, byte[] iv)
        {
            return Ausfuehren(daten, key, iv, CipherMode.ECB, true);
        }

        public byte[] AES_Decrypt_ECB(byte[] daten, byte[] key, byte[] iv)
        {
            return Ausfuehren(daten, key, iv, CipherMode.ECB, false);
        }

        /// <summary>Schlüssel und IV werden aus Passwort und Salt abgeleitet (Rfc2898), CBC.</summary>
        public byte[] AES_Encrypt(byte[] daten, byte[] passwort, byte[] salt)
        {
            var schluessel = new Rfc2898DeriveBytes(passwort, salt, 1000);
            // Successive GetBytes calls continue one derived stream: the key is bytes 0–31 and the
            // IV is bytes 32–47. Decryption must derive them in the same order with the same salt
            // and iteration count, or it cannot restore the data.
            return Ausfuehren(daten, schluessel.GetBytes(32), schluessel.GetBytes(16), CipherMode.CBC, true);
        }

        public byte[] AES_Decrypt(byte[] daten, byte[] passwort, byte[] salt)
        {
            var schluessel = new Rfc2898DeriveBytes(passwort, salt, 1000);
            return Ausfuehren(daten, schluessel.GetBytes(32), schluessel.GetBytes(16), CipherMode.CBC, false);
        }

        private static byte[] Ausfuehren(byte[] daten, byte[] key, byte[] iv, CipherMode modus, bool verschluesseln)
        {
            using (var aes = new RijndaelManaged { KeySize = 256, BlockSize = 128, Mode = modus, Padding = PaddingMode.PKCS7, Key = key, IV = iv })
            using (var ziel = new MemoryStream())
            {
                ICryptoTransform transform = verschluesseln ? aes.CreateEncryptor() : aes.CreateDecryptor();
                // The CryptoStream is closed before ToArray, because closing writes the final
                // padded block. Encrypting 20 bytes therefore yields 32, and encrypting 16 bytes
                // also yields 32.
                using (var crypto = new CryptoStream(ziel, transform, CryptoStreamMode.Write))
                    crypto.Write(daten, 0, daten.Length);
                return ziel.ToArray();
            }
        }
    }
}
