/*
 * Packs a directory into a new archive file, and unpacks an archive into a directory while
 * reporting each entry name through a callback.
 */
using System.IO;
using System.IO.Compression;

namespace Registrierkassa
{
    public class Zip
    {
        public delegate void ProgressDelegate(string sMessage);

        public static void CreateFromDirectory(string verzeichnis, string datei)
        {
            // Throws if the target archive file already exists.
            ZipFile.CreateFromDirectory(verzeichnis, datei);
        }

        /// <summary>Entpackt das Archiv in das Verzeichnis und meldet jede Datei an progress.</summary>
        public static void DecompressToDirectory(string datei, string verzeichnis, ProgressDelegate progress)
        {
            using (ZipArchive archiv = ZipFile.OpenRead(datei))
            {
                foreach (ZipArchiveEntry eintrag in archiv.Entries)
                {
                    // progress is called before extraction and for folder entries too, so it must
                    // not be null.
                    progress(eintrag.FullName);
                    string ziel = Path.Combine(verzeichnis, eintrag.FullName);
                    // Parent folders are created first, because the archive may list a file before
                    // its folder, or list no folder at all.
                    Directory.CreateDirectory(Path.GetDirectoryName(ziel));
                    // Folder entries have an empty Name, so for them only the directory is
                    // created. Existing files are overwritten.
                    if (eintrag.Name.Length > 0)
                        eintrag.ExtractToFile(ziel, true);
                }
            }
        }
    }
}
