namespace Portals.Models
{
    /// <summary>
    /// The application's settings: each key is the Name of a row in the Settings table.
    /// </summary>
    public class Configuration
    {
        public static Configuration Instance { get; } = new Configuration();

        public string this[string key]
        {
            get { return ManageData.GetSettingValue(key); }
        }
    }
}
