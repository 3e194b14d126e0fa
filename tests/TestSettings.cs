/*
 * Test doubles for the program's settings interfaces: a settings store backed by a dictionary, and
 * a plain holder for the data a component receives at initialisation.
 */
using System;
using System.Collections.Generic;
using WELTETIX.Misc.Util;
using WELTETIX.TV;

namespace Tests
{
    // Settings in memory, as the program's settings hand them to its components.
    public class MemorySettings : ISettings
    {
        /// <summary>
        /// Public so tests can seed and inspect stored values directly; every Set overload writes
        /// here and ignores its SettingsType argument.
        /// </summary>
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        /// <summary>
        /// Handlers are neither stored nor called, so no change is ever announced.
        /// </summary>
        public event SettingsChangedEventHandler SettingsChanged { add { } remove { } }
        public bool ContainsKey(string key) { return Values.ContainsKey(key); }
        public void Remove(string key) { Values.Remove(key); }
        /// <summary>
        /// Clears every entry, whatever the type.
        /// </summary>
        public void RemoveAll(SettingsType type) { Values.Clear(); }
        /// <summary>
        /// Returns the default for a missing key. A stored value of another type fails the cast
        /// with InvalidCastException, even an int read as a long, because unboxing needs the exact
        /// type.
        /// </summary>
        T Read<T>(string key, T d) { object v; return Values.TryGetValue(key, out v) ? (T)v : d; }
        public object Get(string key, object d) { return Read(key, d); }
        public string Get(string key, string d) { return Read(key, d); }
        public bool Get(string key, bool d) { return Read(key, d); }
        public int Get(string key, int d) { return Read(key, d); }
        public long Get(string key, long d) { return Read(key, d); }
        public double Get(string key, double d) { return Read(key, d); }
        public DateTime Get(string key, DateTime d) { return Read(key, d); }
        public void Set(string key, object v, SettingsType t) { Values[key] = v; }
        public void Set(string key, string v, SettingsType t) { Values[key] = v; }
        public void Set(string key, bool v, SettingsType t) { Values[key] = v; }
        public void Set(string key, int v, SettingsType t) { Values[key] = v; }
        public void Set(string key, long v, SettingsType t) { Values[key] = v; }
        public void Set(string key, double v, SettingsType t) { Values[key] = v; }
        public void Set(string key, DateTime v, SettingsType t) { Values[key] = v; }
    }

    // What Initialize receives: the settings and the folders of the program's data.
    public class InitData : IInitializationData
    {
        public ISettings Settings { get; set; }
        public string UserSettingsFolder { get; set; }
        public string AppSettingsFolder { get; set; }
    }
}
