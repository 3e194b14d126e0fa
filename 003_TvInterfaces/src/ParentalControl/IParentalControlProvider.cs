/*
 * Exposes whether parental control is on, with change notification, and checks a SecureString
 * password.
 */
using System.ComponentModel;
using System.Security;

namespace WELTETIX.TV.ParentalControl
{
  public interface IParentalControlProvider : INotifyPropertyChanged
  {
    bool IsParentalControlEnabled { get; }
    ParentControlResult Authorize(SecureString password);
  }
}
