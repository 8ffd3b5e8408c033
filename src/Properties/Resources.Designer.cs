namespace Registrierkassa.Properties
{
    /// <summary>
    /// Bilder der Schaltflächen im Hauptfenster (Properties/Resources.resx).
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("Registrierkassa.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap print_48x48
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("print_48x48"); }
        }

        internal static global::System.Drawing.Bitmap Check48x48
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("Check48x48"); }
        }

        internal static global::System.Drawing.Bitmap stock_export_48x48
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("stock_export_48x48"); }
        }
    }
}
