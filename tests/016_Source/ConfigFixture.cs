using System;
using System.IO;
using WELTETIX.Misc.Util;
using WELTETIX.TV;
using WELTETIX.TV.Configuration;
using Xunit;

namespace Tests.Configuration
{
    // ConfigurationManager.Global is one per process and the tuner stand-in one device: the tests that use them run
    // one after another (the configuration tests over one database).
    [CollectionDefinition("Tuner", DisableParallelization = true)]
    public class ConfigCollection { }

    class InitData : IInitializationData
    {
        public ISettings Settings { get; set; }
        public string UserSettingsFolder { get; set; }
        public string AppSettingsFolder { get; set; }
    }

    static class Config
    {
        public static readonly InitData Init = new InitData { AppSettingsFolder = Dir(), UserSettingsFolder = Dir(), Settings = new RegionSettings() };
        static string s_Dir;
        static string Dir() { if (s_Dir == null) Directory.CreateDirectory(s_Dir = Path.Combine(Path.GetTempPath(), "tvc-cfg-" + Guid.NewGuid().ToString("N"))); return s_Dir; }
        static Config() { ((IInitializable)ConfigurationManager.Global).Initialize(Init); }
        public static IConfigurationManager Manager { get { return ConfigurationManager.Global; } }

        // The program's first profile, initialised as the program does.
        public static IConfiguration Default()
        {
            var list = new System.Collections.Generic.List<IConfiguration>();
            Manager.ConfigsGet(list, typeof(WELTETIX.TV.Configuration.Configuration));
            ((IInitializable)list[0]).Initialize(Init);
            return list[0];
        }
    }

    // The one setting the device sync reads.
    class RegionSettings : ISettings
    {
        public event SettingsChangedEventHandler SettingsChanged { add { } remove { } }
        public bool ContainsKey(string key) { return key == "RegionCode"; }
        public void Remove(string key) { }
        public void RemoveAll(SettingsType type) { }
        public object Get(string key, object aDefault) { return aDefault; }
        public string Get(string key, string aDefault) { return key == "RegionCode" ? "DE" : aDefault; }
        public bool Get(string key, bool aDefault) { return aDefault; }
        public int Get(string key, int aDefault) { return aDefault; }
        public long Get(string key, long aDefault) { return aDefault; }
        public double Get(string key, double aDefault) { return aDefault; }
        public DateTime Get(string key, DateTime aDefault) { return aDefault; }
        public void Set(string key, object value, SettingsType type) { }
        public void Set(string key, string value, SettingsType type) { }
        public void Set(string key, bool value, SettingsType type) { }
        public void Set(string key, int value, SettingsType type) { }
        public void Set(string key, long value, SettingsType type) { }
        public void Set(string key, double value, SettingsType type) { }
        public void Set(string key, DateTime value, SettingsType type) { }
    }
}
