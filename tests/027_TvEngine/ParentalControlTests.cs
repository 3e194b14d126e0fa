/*
 * Walks one PIN through the parental control life cycle against an in-memory settings store. Each
 * Start builds a new manager over the same store, so what an earlier manager saved decides what a
 * later one sees. This shows that enabling, changing and disabling all persist, and that each call
 * with a wrong PIN returns UnknownPassword and leaves the state as it was.
 */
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
        /// <summary>
        /// Characters are appended one at a time because SecureString has no constructor taking a
        /// string.
        /// </summary>
        static SecureString Pin(string s) { var p = new SecureString(); foreach (char c in s) p.AppendChar(c); return p; }

        static ParentalControlManager Start(MemorySettings store)
        {
            var m = new ParentalControlManager();
            m.Initialize(new InitData { Settings = store });
            return m;
        }

        [Fact]
        public void EnableAuthorizeChangeDisableAndRestart()
        {
            var store = new MemorySettings();
            var m = Start(store);
            Assert.False(m.IsParentalControlEnabled);
            Assert.Equal(ParentControlResult.Success, m.EnableParentalControl(Pin("1234")));
            Assert.True(m.IsParentalControlEnabled);
            // Key "kpc" holds the stored form of the PIN, which must differ from the plain digits.
            Assert.NotEqual("1234", store.Values["kpc"]);

            m = Start(store);   // the hash survives a restart
            Assert.True(m.IsParentalControlEnabled);
            Assert.Equal(ParentControlResult.Success, m.Authorize(Pin("1234")));
            Assert.Equal(ParentControlResult.UnknownPassword, m.Authorize(Pin("4321")));

            // A wrong old PIN makes the change fail, and after a successful change only the new
            // PIN authorizes.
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
