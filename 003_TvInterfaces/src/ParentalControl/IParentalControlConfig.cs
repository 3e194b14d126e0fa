/*
 * Enables parental control, disables it and changes its password. Each call takes SecureString
 * arguments and returns a ParentControlResult.
 */
using System.Security;

namespace WELTETIX.TV.ParentalControl
{
  public enum ParentControlResult
  {
    Success,
    InvalidPassword,
    /// <summary>
    /// Ok and UnknownPassword add no values; they equal 0 and 1.
    /// </summary>
    Ok = Success, UnknownPassword = InvalidPassword
  }

  public interface IParentalControlConfig
  {
    ParentControlResult EnableParentalControl(SecureString password);
    ParentControlResult DisableParentalControl(SecureString password);
    ParentControlResult ChangePassword(SecureString oldPassword, SecureString newPassword);
  }
}
