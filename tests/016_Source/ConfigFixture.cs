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

    static class Config
    {
        /// <summary>
        /// Both folders are the same temp folder. The region is fixed so that region-dependent
        /// defaults do not vary by machine.
        /// </summary>
        public static readonly InitData Init = new InitData { AppSettingsFolder = Dir(), UserSettingsFolder = Dir(), Settings = new MemorySettings { Values = { { "RegionCode", "DE" } } } };
        static string s_Dir;
        /// <summary>
        /// The folder is created lazily, once per process.
        /// </summary>
        static string Dir() { if (s_Dir == null) Directory.CreateDirectory(s_Dir = Path.Combine(Path.GetTempPath(), "tvc-cfg-" + Guid.NewGuid().ToString("N"))); return s_Dir; }
        /// <summary>
        /// A static constructor runs once per AppDomain, so Global is initialised a single time,
        /// whichever test touches Config first.
        /// </summary>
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

}
