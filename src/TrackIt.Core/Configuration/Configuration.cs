using System;
using System.IO;

namespace TrackIt.Core.Configuration
{
    /// <summary>
    /// The kind of content stored under a configuration locator.
    /// </summary>
    public enum ConfigurationContentType
    {
        Binary
    }

    /// <summary>
    /// The content stored for a configuration section.
    /// </summary>
    public class ConfigurationData
    {
        public ConfigurationData(ConfigurationSection section)
        {
        }

        public byte[] Content { get; set; }
    }

    /// <summary>
    /// Names a stored configuration: the configuration it belongs to and its key in it.
    /// </summary>
    public class ConfigurationLocator
    {
        public ConfigurationLocator(string configName, string key)
        {
            ConfigName = configName;
            Key = key;
        }

        public string ConfigName { get; private set; }
        public string Key { get; private set; }

        internal string FileName
        {
            get { return Path.Combine(ConfigurationFactory.SettingsFolder, ConfigName, Key); }
        }
    }

    public static class ConfigurationLocatorFactory
    {
        public static ConfigurationLocator GetReportsConfigurationLocator(string configName, string key)
        {
            return new ConfigurationLocator(configName, key);
        }
    }

    /// <summary>
    /// The store of binary configurations: one file per locator, under the settings folder.
    /// </summary>
    public class Configuration : IDisposable
    {
        /// <summary>
        /// The section stored under the locator, or null when there is none.
        /// </summary>
        public ConfigurationSection GetRootSection(ConfigurationLocator locator, ConfigurationContentType contentType)
        {
            if (!File.Exists(locator.FileName))
            {
                return null;
            }

            ConfigurationSection section = new ConfigurationSection(locator.ConfigName + "/" + locator.Key, "/", null);
            section.ConfigurationData = new ConfigurationData(section);
            section.ConfigurationData.Content = File.ReadAllBytes(locator.FileName);
            return section;
        }

        public void SetSection(ConfigurationLocator locator, ConfigurationSection section)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(locator.FileName));
            File.WriteAllBytes(locator.FileName, section.ConfigurationData.Content);
        }

        public void DeleteSection(ConfigurationLocator locator, string sectionPath)
        {
            File.Delete(locator.FileName);
        }

        public void Dispose()
        {
        }
    }

    public static class ConfigurationFactory
    {
        public static Configuration GetInstance()
        {
            return new Configuration();
        }

        /// <summary>
        /// The settings folder: $TRACKIT_CONFIG, else config/ beside the running program.
        /// </summary>
        internal static string SettingsFolder
        {
            get
            {
                return Environment.GetEnvironmentVariable("TRACKIT_CONFIG")
                    ?? Path.Combine(AppContext.BaseDirectory, "config");
            }
        }

        /// <summary>
        /// A section of TrackIt.config in the settings folder.
        /// </summary>
        internal static ConfigurationSection GetTrackItSection(string name)
        {
            return ConfigurationSection.Load(Path.Combine(SettingsFolder, "TrackIt.config")).GetSubsection(name);
        }
    }

    public static class RampComponentConfiguration
    {
        public static ConfigurationSection GetComponentFrameworkConfigurationSection()
        {
            return ConfigurationFactory.GetTrackItSection("ComponentFramework");
        }
    }
}
