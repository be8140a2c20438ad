using System;
using System.Web.Configuration;

namespace ePracownik_out.Helpers
{
    /// <summary>
    /// Ustawienia usługi wczytywane przy starcie aplikacji.
    /// </summary>
    public static class WebAPIConfig
    {
        public static Settings settings;

        /// <summary>
        /// Wczytaj rodzaj kwalifikacji płacowych z ustawienia PayrollType w web.config.
        /// </summary>
        public static void Load()
        {
            settings = new Settings
            {
                payrollType = (Settings.PayrollType)Enum.Parse(typeof(Settings.PayrollType), WebConfigurationManager.AppSettings["PayrollType"])
            };
        }
    }

    public class Settings
    {
        public enum PayrollType
        {
            Symfonia_Classes,
            Symfonia_Logic
        }

        public PayrollType payrollType { get; set; }
    }
}
