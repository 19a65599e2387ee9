using System.Configuration;
using System.Reflection;

namespace VdcCommon
{
    /// <summary>
    /// Who makes the product and which application's libraries it installs, from the appSettings of
    /// the exe's own config file (also when a host such as InstallUtil loads the exe).
    /// </summary>
    public class ApplicationFeatures
    {
        public static ApplicationFeatures Instance { get; } = new ApplicationFeatures();

        public string ApplicationManufacturer { get; set; }
        public string ProductName { get; set; }
        public string ApplicationName { get; set; }

        ApplicationFeatures()
        {
            KeyValueConfigurationCollection settings = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location).AppSettings.Settings;
            ApplicationManufacturer = settings["ApplicationManufacturer"]?.Value;
            ProductName = settings["ProductName"]?.Value;
            ApplicationName = settings["ApplicationName"]?.Value;
        }
    }
}
