/*
 * Specializes ObservableLocalizedEnumList for AmplifierMode, adding no members.
 */
using WELTETIX.TV.Configuration;
using WELTETIX.WPFCore;

namespace TvApp
{
  public class AmplifierModeList : ObservableLocalizedEnumList<AmplifierMode>
  {
    public AmplifierModeList()
    {
    }
  }
}
