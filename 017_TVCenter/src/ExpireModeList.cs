namespace TvApp
{
  #region Using directives

  using WELTETIX.Translation;
  using WELTETIX.TV.Tasks;
  using WELTETIX.WPFCore;

  #endregion Using directives

  /// <summary>
  /// Provides all available expire modes.
  /// </summary>
  public class ExpireModeList : ObservableLocalizedEnumList<ExpireMode>
  {
  }
}
