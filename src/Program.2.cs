/*
 * Starts the Windows Forms application: it logs entry, enables visual styles and GDI+ text
 * rendering, runs the RegistrierkassaFunktionen form until it closes, then logs exit.
 */
using System;
using System.Windows.Forms;

using log4net;
using log4net.Config;
using log4net.Core;

namespace Registrierkassa
{
    static class Program
    {
        static readonly ILog logger = LogManager.GetLogger("Program");


        [STAThread]
        static void Main()
        {
            logger.Debug("Main");

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Forms.RegistrierkassaFunktionen());

            logger.Debug("Exit");
        }

    }
}
