using System.Configuration;

namespace Registrierkassa.Properties
{
    internal sealed partial class Settings : System.Configuration.ApplicationSettingsBase
    {
    }
}
