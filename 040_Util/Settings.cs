/*
 * Declares a typed key/value settings store that raises an event on each change, with
 * scope-defaulting extension methods. The enum folds many caller-facing names onto two scopes:
 * user and machine-wide.
 */
using System;

namespace WELTETIX.Misc.Util
{
    /// <summary>Where a setting is kept: per user (User) or for the whole machine (App). The other names are what callers call these two.</summary>
    public enum SettingsType
    {
        User = 0,
        App = 1,
        /// <summary>
        /// Aliases share their number, so RoamingConfig == User is true and ToString of value 0 may
        /// give any of these names. A switch with case User and case Default together does not
        /// compile, so switch on one name per value.
        /// </summary>
        RoamingConfig = User,
        Default = User,
        Auto = User,
        LocalizeName = User,
        System = App,
        MachineSpecific = App,
        LocalMachine = App,
        Shared = App,
    }

    public delegate void SettingsChangedEventHandler(object sender, SettingsChangedEventArgs e);

    /// <summary>
    /// The key is fixed to string and both old and new values to object on top of the generic
    /// dictionary-change arguments.
    /// </summary>
    public class SettingsChangedEventArgs : NotifyDictionaryChangedEventArgs<string, object>
    {
        public SettingsChangedEventArgs(NotifyDictionaryChangedAction action, string key, object oldValue, object newValue)
            : base(action, key, oldValue, newValue)
        {
        }
    }

    /// <summary>A key/value settings store (019's WPFSettings in TVCenter).</summary>
    public interface ISettings
    {
        event SettingsChangedEventHandler SettingsChanged;
        bool ContainsKey(string key);
        /// <summary>Removes a key; a key ending in '*' removes every key starting with the rest.</summary>
        void Remove(string key);
        void RemoveAll(SettingsType type);
        object Get(string key, object aDefault);
        string Get(string key, string aDefault);
        bool Get(string key, bool aDefault);
        int Get(string key, int aDefault);
        long Get(string key, long aDefault);
        double Get(string key, double aDefault);
        DateTime Get(string key, DateTime aDefault);
        /// <summary>
        /// The overload is chosen at compile time from the value's static type, so Set(key, 5,
        /// type) binds to the int version and not the object one.
        /// </summary>
        void Set(string key, object value, SettingsType type);
        void Set(string key, string value, SettingsType type);
        void Set(string key, bool value, SettingsType type);
        void Set(string key, int value, SettingsType type);
        void Set(string key, long value, SettingsType type);
        void Set(string key, double value, SettingsType type);
        void Set(string key, DateTime value, SettingsType type);
    }

    /// <summary>Set without a SettingsType stores a user setting.</summary>
    public static class SettingsExtensions
    {
        /// <summary>
        /// Each extension passes SettingsType.User, so a call without a scope never writes a
        /// machine-wide setting.
        /// </summary>
        public static void Set(this ISettings s, string key, object value) { s.Set(key, value, SettingsType.User); }
        public static void Set(this ISettings s, string key, string value) { s.Set(key, value, SettingsType.User); }
        public static void Set(this ISettings s, string key, bool value) { s.Set(key, value, SettingsType.User); }
        public static void Set(this ISettings s, string key, int value) { s.Set(key, value, SettingsType.User); }
        public static void Set(this ISettings s, string key, long value) { s.Set(key, value, SettingsType.User); }
        public static void Set(this ISettings s, string key, double value) { s.Set(key, value, SettingsType.User); }
        public static void Set(this ISettings s, string key, DateTime value) { s.Set(key, value, SettingsType.User); }
    }
}
