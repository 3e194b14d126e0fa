using WELTETIX.WPFCore;
using WELTETIX.TV.Tasks;

namespace TvApp
{
    /// <summary>
    /// ShutdownType.
    /// </summary>
    public class ShutdownTypesList : ObservableLocalizedEnumList<ShutdownType>
    {
    }
}
