/*
 * Stand-in for the host ERP's IntraSell_DLL.dll: only ClassSettings, the members the register calls.
 * The host keeps its data in one folder (on Windows C:\IntraSell_Net); here the environment variable
 * INTRASELL_NET names it, else ~/IntraSell_Net. The host's settings are a plain file "settings.txt" in that folder, one
 * "Name=Wert" a line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IntraSell_DLL
{
    public class ClassSettings
    {
        private const string DATEINAME = "settings.txt";

        public static string GetDataPath()
        {
            string pfad = Environment.GetEnvironmentVariable("INTRASELL_NET");
            if (String.IsNullOrEmpty(pfad))
                pfad = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "IntraSell_Net");
            return pfad.TrimEnd('/', '\\');
        }

        private static string Datei()
        {
            return Path.Combine(GetDataPath(), DATEINAME);
        }

        private static List<string> Zeilen()
        {
            return File.Exists(Datei()) ? File.ReadAllLines(Datei()).ToList() : new List<string>();
        }

        public string Read(string name)
        {
            string zeile = Zeilen().FirstOrDefault(z => z.StartsWith(name + "="));
            return zeile == null ? null : zeile.Substring(name.Length + 1);
        }

        public void Write(string name, string wert)
        {
            List<string> zeilen = Zeilen();
            zeilen.RemoveAll(z => z.StartsWith(name + "="));
            zeilen.Add(name + "=" + wert);
            Directory.CreateDirectory(GetDataPath());
            File.WriteAllLines(Datei(), zeilen);
        }
    }
}
