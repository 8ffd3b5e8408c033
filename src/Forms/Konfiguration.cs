/*
 * Edits the register's settings in a grid bound directly to Properties.Settings.Default, so
 * changes in the grid alter the live values at once. LoadSettings copies the host's stored strings
 * into those settings. The Speichern button writes each one back as text through SetSetting and
 * then saves the application settings. Both directions use the invariant culture, so a value such
 * as 1.5 is stored as "1.5" and read back the same whatever the user's culture is.
 */
using IntraSell_DLL;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Windows.Forms;

namespace Registrierkassa.Forms
{
    /// <summary>
    /// Die Einstellungen der Registrierkassa. Sie stehen in den Einstellungen des Hostprogramms
    /// (ClassSettings) und werden beim Start in Properties.Settings.Default übernommen.
    /// </summary>
    public class Konfiguration : Form
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger("Konfiguration(Form)");

        private readonly PropertyGrid propertyGridEinstellungen;
        private readonly Button buttonSpeichern;

        public Konfiguration()
        {
            propertyGridEinstellungen = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = Properties.Settings.Default };
            buttonSpeichern = new Button { Text = "Speichern", Dock = DockStyle.Bottom, Height = 32 };
            buttonSpeichern.Click += buttonSpeichern_Click;
            Controls.Add(propertyGridEinstellungen);
            Controls.Add(buttonSpeichern);
            Text = "Konfiguration";
            ClientSize = new System.Drawing.Size(600, 400);
        }

        /// <summary>
        /// Übernimmt jede Einstellung, die das Hostprogramm hält, in Properties.Settings.Default.
        /// </summary>
        public static void LoadSettings()
        {
            logger.Debug("LoadSettings");
            ClassSettings cfg = new ClassSettings();
            // A setting the host store does not know (Read gives null) keeps its current or
            // default value. A malformed value, such as "abc" for a numeric setting, makes the
            // converter throw, and settings already copied stay copied.
            foreach (SettingsProperty einstellung in Properties.Settings.Default.Properties)
            {
                string wert = cfg.Read(einstellung.Name);
                if (wert != null)
                    Properties.Settings.Default[einstellung.Name] = TypeDescriptor.GetConverter(einstellung.PropertyType).ConvertFromInvariantString(wert);
            }
        }

        /// <summary>
        /// Schreibt eine Einstellung in die Einstellungen des Hostprogramms.
        /// </summary>
        public static void SetSetting(string name, string wert)
        {
            logger.InfoFormat("SetSetting {0} auf {1}", name, wert);
            // Each call opens the host store anew, and Write replaces any earlier line for the
            // same name.
            new ClassSettings().Write(name, wert);
        }

        private void buttonSpeichern_Click(object sender, EventArgs e)
        {
            try
            {
                // The host store is written first, one setting at a time, so if one write throws,
                // the later ones and Save are skipped, while the earlier ones stay written.
                foreach (SettingsProperty einstellung in Properties.Settings.Default.Properties)
                    SetSetting(einstellung.Name, Convert.ToString(Properties.Settings.Default[einstellung.Name], System.Globalization.CultureInfo.InvariantCulture));
                Properties.Settings.Default.Save();
                MessageBox.Show("Die Einstellungen wurden gespeichert.", "Konfiguration");
            }
            catch (Exception ex)
            {
                // Any failure in writing or saving ends up here, is shown and logged, and is not
                // passed on to the caller.
                MessageBox.Show(ex.Message, "Fehler", MessageBoxButtons.OK, MessageBoxIcon.Error);
                logger.Error("Speichern", ex);
            }
        }
    }
}
