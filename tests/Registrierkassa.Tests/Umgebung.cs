/*
 * Builds the shared environment all tests run in and offers helpers for it. The static constructor
 * runs once, before first use. It finds the repository by its stubs folder, recreates an empty
 * temporary data folder, points INTRASELL_NET at it and runs scripts/setup.sh. It then puts the
 * RegKP build first on PATH and sets the working directory. Dialoge answers message boxes from a
 * WinForms timer and reaches private fields and handlers by reflection. Tests share the database,
 * settings and process-wide state, so parallel execution is turned off.
 */
using IntraSell_DLL;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Registrierkassa.Tests
{
    /// <summary>
    /// Die Umgebung wie beim Hostprogramm: ein eigener Datenordner mit den Hosteinstellungen dieser
    /// Maschine (von scripts/setup.sh gelegt), Arbeitsverzeichnis = Programmordner, RegKP.exe im PATH.
    /// </summary>
    internal static class Umgebung
    {
        /// <summary>
        /// 44 characters, the length that the window's key check requires.
        /// </summary>
        public const string AESKEY = "q3Tx3b5lDm1qN3s9e9W8hA0dN2sB7rW5rO6oN8sD4bC=";
        public static readonly string Repo;
        public static readonly string Daten;

        static Umgebung()
        {
            Repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(Repo, "stubs")))
                Repo = Path.GetDirectoryName(Repo.TrimEnd('/'));
            Daten = Path.Combine(Path.GetTempPath(), "regkassa-tests", "IntraSell_Net");
            // Deletes the whole regkassa-tests folder, so each run starts without data from
            // earlier runs.
            if (Directory.Exists(Path.GetDirectoryName(Daten)))
                Directory.Delete(Path.GetDirectoryName(Daten), true);
            Directory.CreateDirectory(Daten);
            // Set before Setup so the script, run as a child process, inherits the variable.
            Environment.SetEnvironmentVariable("INTRASELL_NET", Daten);
            Setup();
            // Uses ':' as the separator. Prepending the stub build means its RegKP.exe is found
            // first.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Repo, "stubs/RegKP/bin/Debug/net48") + ":" + Environment.GetEnvironmentVariable("PATH"));
            // Relative paths such as the qrcode PNG names resolve against this folder.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }

        /// <summary>scripts/setup.sh für den eigenen Datenordner: Hosteinstellungen dieses Checkouts, aktuelle Dumps des Hosts.</summary>
        public static void Setup()
        {
            // The script path is relative, so it runs from Repo. A nonzero exit code fails the
            // calling test.
            using (var prozess = Process.Start(new ProcessStartInfo("bash", "scripts/setup.sh") { UseShellExecute = false, WorkingDirectory = Repo }))
            {
                prozess.WaitForExit();
                Assert.Equal(0, prozess.ExitCode);
            }
        }

        public static void Einstellung(string name, string wert)
        {
            new ClassSettings().Write(name, wert);
        }

        /// <summary>Leere Datenbank, erster Start, Identifikation und AES-Schlüssel, mit dem gewählten Dienst.</summary>
        public static Registrierkassa NeueKassa(string dienst, bool mitAES = true)
        {
            Einstellung("Zertifikatdienst", dienst);
            var kassa = new Registrierkassa();
            LeereDatenbank(kassa);
            // Initialization must succeed on the emptied database before the ID and the key are
            // set.
            Assert.True(kassa.InitForFirstTime());
            kassa.KassaIdentifikationFestlegen("TEST-1");
            if (mitAES)
                kassa.AES256PasswortFestlegen(AESKEY);
            return kassa;
        }

        public static void LeereDatenbank(Registrierkassa kassa)
        {
            // Any exception is swallowed; a failed reset shows up only in later assertions.
            try { kassa.SpeicherFuerTestsVorbereiten(); } catch (Exception) { }
        }

        public static Model.Beleg Verkauf(long nummer, params Model.Position[] positionen)
        {
            var beleg = new Model.Beleg { FortlaufendeNummer = nummer, Datum = DateTime.Now, Bemerkung = "Verkauf" };
            foreach (var p in positionen)
            {
                beleg.AddPosition(p);
                // Adds the gross value rounded per position. For example 3.333 × 3 × 1.13 =
                // 11.29887 adds 11.30.
                beleg.Umsatz += Math.Round(p.PreisNetto * p.Stk * (1 + p.Mwst / 100m), 2);
            }
            return beleg;
        }

        /// <summary>Startet ein Programm dieses Repos unter Mono, z.B. den Signierserver.</summary>
        public static Process Starte(string exe, string argumente = "")
        {
            // The path is quoted so it may contain spaces. The program runs with its own folder as
            // working directory.
            var prozess = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Repo, exe) + "\" " + argumente)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = Path.GetDirectoryName(Path.Combine(Repo, exe))
            });
            // Reads stdout continuously and discards it, so a full pipe cannot block the child.
            prozess.OutputDataReceived += (s, e) => { };
            prozess.BeginOutputReadLine();
            return prozess;
        }

        public static void WarteAufPort(int port)
        {
            // Up to 100 tries with 200 ms pauses, so about 20 seconds before the TimeoutException.
            for (int i = 0; i < 100; i++)
            {
                // The probe connection is closed immediately after it succeeds.
                try { using (new TcpClient("127.0.0.1", port)) return; }
                catch (SocketException) { Thread.Sleep(200); }
            }
            throw new TimeoutException("Port " + port);
        }

        public static void Beende(Process prozess)
        {
            // Waits for exit so the process is gone before the next test starts another one on the
            // same port.
            prozess.Kill();
            prozess.WaitForExit();
        }

        /// <summary>Der älteste Beleg der Warteschlange zur Nachsignierung, wie ihn die Kassa lädt.</summary>
        public static Model.Beleg ErsterNichtSignierterBeleg(Registrierkassa kassa)
        {
            // Calls the private method by reflection; it returns null when the queue is empty.
            return (Model.Beleg)typeof(Registrierkassa).GetMethod("GetErsterNichtSignierterBeleg", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(kassa, null);
        }

        public static int Tokens(string qrText)
        {
            // The leading empty token before the first '_' is counted too.
            return qrText.Split('_').Length;
        }
    }

    /// <summary>
    /// Beantwortet die Meldungsfenster des Fensters (Mono: MessageBoxForm) und merkt sich ihren Titel und Text.
    /// </summary>
    internal sealed class Dialoge : IDisposable
    {
        public readonly List<string> Texte = new List<string>();
        public DialogResult Antwort = DialogResult.Yes;
        /// <summary>
        /// A WinForms timer ticks on the UI thread, also while a modal message box runs its own
        /// loop.
        /// </summary>
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };

        public Dialoge()
        {
            timer.Tick += (s, e) =>
            {
                // Finds message boxes by type name. ToList copies the list, because setting
                // DialogResult closes the form and changes OpenForms.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    // Records the title, ": " and the private msgbox_text field.
                    Texte.Add(f.Text + ": " + f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
                    f.DialogResult = Antwort;
                }
            };
            timer.Start();
        }

        public void Dispose()
        {
            timer.Dispose();
        }

        public static object Feld(object objekt, string name)
        {
            // Reads a private instance field. An unknown name makes GetField return null, and the
            // call then throws NullReferenceException.
            return objekt.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(objekt);
        }

        public static void Klick(object objekt, string handler)
        {
            // Calls a private handler with a null sender, then pumps messages so its follow-up
            // work and dialogs are processed.
            objekt.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(objekt, new object[] { null, EventArgs.Empty });
            Application.DoEvents();
        }
    }
}
