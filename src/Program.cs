/*
 * Starts the Windows Forms application with visual styles and opens the cash register management
 * form as the main window; Main logs its exit only after that form closes.
 */
using log4net;
using Registrierkassa.Forms;
using System;
using System.Windows.Forms;

[assembly: log4net.Config.XmlConfigurator(Watch = true)]

namespace Registrierkassa
{
    internal static class Program
    {
        private static ILog logger = LogManager.GetLogger("Program");

        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            logger.Debug("Main");
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new RegistrierkassaFunktionen());
            logger.Debug("Exit");
        }
    }
}
