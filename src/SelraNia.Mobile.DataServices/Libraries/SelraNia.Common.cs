/*
 * Provides small shared helpers: a debug log that appends to a file under App_Data, access to the
 * connection string and configuration sections, and a Hashtable extension that returns a setting
 * as a string.
 */
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Web;

namespace SelraNia.Common.Logging
{
    public class Log
    {
        /// <summary>
        /// A single shared instance, so every caller appends through the same object and the same
        /// lock.
        /// </summary>
        public static InnerLog ServerLog = new InnerLog();

        public class InnerLog
        {
            public string GetLogPath()
            {
                return Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data", "MobileService.log");
            }

            public void Debug(string message)
            {
                // Locking the shared instance serializes appends from concurrent requests to the
                // one log file; each line starts with a sortable timestamp such as
                // 2020-01-31T08:15:00.
                lock (this)
                {
                    File.AppendAllText(GetLogPath(), $"{DateTime.Now:s} DEBUG {message}\r\n");
                }
            }
        }
    }
}

namespace SelraNia.Common.Config
{
    public class Databases
    {
        public string SelraNia
        {
            // Reads the "SelraNia" entry from the connection strings section on each access.
            get { return ConfigurationManager.ConnectionStrings["SelraNia"].ConnectionString; }
        }
    }

    public class GlobalSettings
    {
        public static GlobalSettings ServerSettings = new GlobalSettings();

        public Hashtable this[string section]
        {
            // Returns the named configuration section cast to a Hashtable, so that section must be
            // one that yields a Hashtable.
            get { return (Hashtable)ConfigurationManager.GetSection(section); }
        }
    }
}

namespace SelraNia.Common.Types
{
    public static class SettingsExtensions
    {
        public static string AsString(this Hashtable settings, string key)
        {
            // Casts the stored value, so a key that holds a non-string value throws rather than
            // being converted.
            return (string)settings[key];
        }
    }
}
