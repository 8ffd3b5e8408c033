/*
 * Stand-in for RegKP.exe, the smart card's signing program that ZertifikatdienstSecureCardRegKP
 * drives. Commands: Signiere <text>, Seriennummer, Verifiziere <signature> <text>, DEP_Export, Info.
 * It signs with its own RSA key (RSA/SHA-256, Base64) kept beside the exe, and keeps its own data
 * log of what it signed there. Unknown commands end with exit code 1.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RegKP
{
    internal static class Program
    {
        private static readonly string Ordner = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string Schluesseldatei = Path.Combine(Ordner, "RegKP.key");
        private static readonly string Protokolldatei = Path.Combine(Ordner, "RegKP.dep");

        private static RSACryptoServiceProvider Schluessel()
        {
            var rsa = new RSACryptoServiceProvider(2048);
            if (File.Exists(Schluesseldatei))
                rsa.FromXmlString(File.ReadAllText(Schluesseldatei));
            else
                File.WriteAllText(Schluesseldatei, rsa.ToXmlString(true));
            return rsa;
        }

        /// <summary>Die Seriennummer: die ersten vier Bytes des SHA-256 des Modulus, als positive Dezimalzahl.</summary>
        private static int Seriennummer(RSA rsa)
        {
            byte[] hash = SHA256.Create().ComputeHash(rsa.ExportParameters(false).Modulus);
            return BitConverter.ToInt32(hash, 0) & 0x7FFFFFFF;
        }

        private static int Main(string[] args)
        {
            if (args.Length == 0)
                return 1;
            using (var rsa = Schluessel())
            {
                switch (args[0])
                {
                    case "Signiere":
                        string signatur = Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(args[1]), "SHA256"));
                        File.AppendAllText(Protokolldatei, args[1] + "_" + signatur + Environment.NewLine);
                        Console.WriteLine(signatur);
                        return 0;
                    case "Seriennummer":
                        Console.WriteLine(Seriennummer(rsa));
                        return 0;
                    case "Verifiziere":
                        bool ok = rsa.VerifyData(Encoding.UTF8.GetBytes(args[2]), "SHA256", Convert.FromBase64String(args[1]));
                        Console.WriteLine(ok ? "OK" : "FEHLER");
                        return 0;
                    case "DEP_Export":
                        Console.WriteLine("RegKP DEP-Export, Seriennummer " + Seriennummer(rsa));
                        if (File.Exists(Protokolldatei))
                            Console.Write(File.ReadAllText(Protokolldatei));
                        return 0;
                    case "Info":
                        int anzahl = File.Exists(Protokolldatei) ? File.ReadAllLines(Protokolldatei).Length : 0;
                        Console.WriteLine("RegKP: Seriennummer {0}, RSA {1} Bit, {2} Belege signiert", Seriennummer(rsa), rsa.KeySize, anzahl);
                        return 0;
                    default:
                        Console.WriteLine("Unbekannter Befehl " + args[0]);
                        return 1;
                }
            }
        }
    }
}
