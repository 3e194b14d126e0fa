using System.Windows;
using System.Windows.Controls;

using WELTETIX.TV.Channels;

namespace TvApp {
  // ------------------------------------------------------------------
  /// <summary>
  /// Chooses the item template for inputs and channels in the channel selector.
  /// </summary>
  public class ChannelSelectorViewTemplateSelector : DataTemplateSelector {
    // ----------------------------------------------------------------
    /// <summary>
    /// SelectTemplate
    /// </summary>
    public override DataTemplate SelectTemplate(object item, DependencyObject container) {
      // Items implementing IInputChannel get the input template; every other item, including null,
      // gets the channel template.
      string resourceKey = (item is IInputChannel) ? "LDataTemplateChannelSelectorViewInputItem" : "LDataTemplateChannelSelectorViewChannelItem";
      // Assumes the container is a FrameworkElement; FindResource throws if the key is not found
      // in its resource lookup chain.
      return (DataTemplate)((FrameworkElement)container).FindResource(resourceKey);
    }
  }
}
