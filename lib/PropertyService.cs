using System;
using System.Configuration;

namespace ClsService
{
    /// <summary>
    /// Reads the site's settings from the appSettings of web.config.
    /// </summary>
    public class PropertyService
    {
        /// <summary>
        /// True only when the key is present and set to "true"; absent or any other value is false.
        /// </summary>
        public bool getBoolProperty(String key)
        {
            bool value;
            return Boolean.TryParse(ConfigurationManager.AppSettings[key], out value) && value;
        }
    }
}
