namespace TvApp
{
  #region Using directives

  using WELTETIX.TV.Tasks;
  using WELTETIX.Translation;
  using WELTETIX.WPFCore;

  #endregion Using directives

  /// <summary>
  /// Provides all available recurrence modes.
  /// </summary>
  public class RecurrenceModeList : ObservableLocalizedEnumList<RecurrenceMode>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="RecurrenceModeList"/> class.
    /// </summary>
    /// <param name="init">The init.</param>
    public RecurrenceModeList(RecurrenceMode[] init) : base(init)
    {
    }
  }
}
