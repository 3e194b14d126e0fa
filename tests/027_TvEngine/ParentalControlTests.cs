using System;
using System.Collections.Generic;
using System.Security;
using WELTETIX.Misc.Util;
using WELTETIX.TV;
using WELTETIX.TV.ParentalControl;
using Xunit;

namespace Tests.TvEngine
{
    public class ParentalControlTests
    {
        class Store : ISettings, IInitializationData
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();
            public ISettings Settings { get { return this; } }
            public string UserSettingsFolder { get { return null; } }
            public string AppSettingsFolder { get { return null; } }
            public event SettingsChangedEventHandler SettingsChanged { add { } remove { } }
            public bool ContainsKey(string key) { return Values.ContainsKey(key); }
            public void Remove(string key) { Values.Remove(key); }
            public void RemoveAll(SettingsType type) { Values.Clear(); }
            T G<T>(string k, T d) { object v; return Values.TryGetValue(k, out v) ? (T)v : d; }
            public object Get(string k, object d) { return G(k, d); }
            public string Get(string k, string d) { return G(k, d); }
            public bool Get(string k, bool d) { return G(k, d); }
            public int Get(string k, int d) { return G(k, d); }
            public long Get(string k, long d) { return G(k, d); }
            public double Get(string k, double d) { return G(k, d); }
            public DateTime Get(string k, DateTime d) { return G(k, d); }
            public void Set(string k, object v, SettingsType t) { Values[k] = v; }
            public void Set(string k, string v, SettingsType t) { Values[k] = v; }
            public void Set(string k, bool v, SettingsType t) { Values[k] = v; }
            public void Set(string k, int v, SettingsType t) { Values[k] = v; }
            public void Set(string k, long v, SettingsType t) { Values[k] = v; }
            public void Set(string k, double v, SettingsType t) { Values[k] = v; }
            public void Set(string k, DateTime v, SettingsType t) { Values[k] = v; }
        }

        static SecureString Pin(string s) { var p = new SecureString(); foreach (char c in s) p.AppendChar(c); return p; }

        static ParentalControlManager Start(Store store)
        {
            var m = new ParentalControlManager();
            m.Initialize(store);
            return m;
        }

        [Fact]
        public void EnableAuthorizeChangeDisableAndRestart()
        {
            var store = new Store();
            var m = Start(store);
            Assert.False(m.IsParentalControlEnabled);
            Assert.Equal(ParentControlResult.Success, m.EnableParentalControl(Pin("1234")));
            Assert.True(m.IsParentalControlEnabled);
            Assert.NotEqual("1234", store.Values["kpc"]);

            m = Start(store);   // the hash survives a restart
            Assert.True(m.IsParentalControlEnabled);
            Assert.Equal(ParentControlResult.Success, m.Authorize(Pin("1234")));
            Assert.Equal(ParentControlResult.UnknownPassword, m.Authorize(Pin("4321")));

            Assert.Equal(ParentControlResult.UnknownPassword, m.ChangePassword(Pin("0000"), Pin("5555")));
            Assert.Equal(ParentControlResult.Success, m.ChangePassword(Pin("1234"), Pin("5555")));
            Assert.Equal(ParentControlResult.UnknownPassword, m.Authorize(Pin("1234")));

            Assert.Equal(ParentControlResult.UnknownPassword, m.DisableParentalControl(Pin("1234")));
            Assert.True(m.IsParentalControlEnabled);
            Assert.Equal(ParentControlResult.Success, m.DisableParentalControl(Pin("5555")));
            Assert.False(m.IsParentalControlEnabled);
            Assert.False(Start(store).IsParentalControlEnabled);
        }
    }
}
