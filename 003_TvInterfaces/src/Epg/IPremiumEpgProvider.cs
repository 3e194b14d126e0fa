/*
 * Extends an EPG provider with display data (name, a logo typed as Object, a website) and account
 * operations that expose an expiry date and flags. It also has a query that fills the caller's
 * list with scheduled entries.
 */
using System;
using System.Collections.Generic;

namespace WELTETIX.TV.Epg
{
  public interface IPremiumEpgProvider : IEpgProvider
  {
    string   DisplayName { get; }
    Object   Logo { get; }
    Uri      Website { get; }

    void     CreateAccount(string username, string password, string email);
    void     LoginAccount(string username, string password);
    void     LogoutAccount();
    void     RenewAccount();
    void     DeleteAccount();
    DateTime AccountExpiryDate { get; }
    AccountFlags AccountFlags { get; }

    void     GetScheduledEpgEntries(IList<IEpgEntry> list);
  }
}
