/*
 * Bindable model for one radio preset slot, holding a label, an optional channel and a selection
 * flag; each setter raises PropertyChanged only when the value differs from the stored one.
 */
using System.ComponentModel;
using WELTETIX.TV.Channels;
using WELTETIX.Translation;

namespace TvApp.Radio
{
	public class PresetItem : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		string m_DisplayName;
		IChannelBase m_Channel;
		bool m_IsSelected;

		public PresetItem(string displayName, IChannelBase channel)
		{
			DisplayName = displayName;
			Channel = channel;
		}

		public string DisplayName
		{
			get { return m_DisplayName; }
			set
			{
				if (m_DisplayName != value)
				{
					m_DisplayName = value;
					OnPropertyChanged("DisplayName");
				}
			}
		}

		public IChannelBase Channel
		{
			get { return m_Channel; }
			set
			{
				// Changing the channel also raises ToolTip, because the tooltip text is computed
				// from the channel.
				if (m_Channel != value)
				{
					m_Channel = value;
					OnPropertyChanged("Channel");
					OnPropertyChanged("ToolTip");
				}
			}
		}

		public bool IsSelected
		{
			get { return m_IsSelected; }
			set
			{
				if (m_IsSelected != value)
				{
					m_IsSelected = value;
					OnPropertyChanged("IsSelected");
				}
			}
		}

		public string ToolTip
		{
			get
			{
				// For example, a channel shown as X gives "X", then CRLF, then the localized hint.
				// With no channel, or with no global translator, that part is left out, down to an
				// empty string.
				string text = m_Channel != null ? m_Channel.DisplayName + "\r\n" : "";

				ITranslator translate = Translator.Global;
				if (translate != null)
					text += translate.Localize("ToolTip.Radio.PresetButton");

				return text;
			}
		}

		void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
