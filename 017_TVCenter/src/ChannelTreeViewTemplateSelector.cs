/*
 * Picks the tree-view template by item kind: channel lists get the channel-list template, any
 * other item the channel template, found through the container's resources.
 */
using System.Windows; 
using System.Windows.Controls; 
using WELTETIX.TV.Channels;
 
namespace TvApp
{
 
public class ChannelListTreeViewTemplateSelector : DataTemplateSelector 
{ 
	public override DataTemplate SelectTemplate(object item, DependencyObject container) 
	{
		string key;
		if (item is IChannelList)
			key = "LDataTemplateChannelListTV";
		else
			key = "LDataTemplateChannelTV";
		return (DataTemplate)((FrameworkElement)container).FindResource(key);
	}
}
}
