/*
 * An exception type with only a parameterless constructor, so it carries just the default message.
 */
using System;
using IntraSell_DLL;
using MySql.Data.MySqlClient;

namespace Registrierkassa
{
    [Serializable]
    class SpeicherExistiertNichtFehler: Exception
    {
        public SpeicherExistiertNichtFehler() : base()
        {
        }
    }
}
