/*
 * Models one audio/video input of a device, holding its input and source names, selectable audio
 * inputs and its input configuration. DisplayName, ActiveAudioInput and InputConfig raise
 * PropertyChanged for bound views, while the name setters store silently. Inputs sort by input
 * name first and then by source name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;

namespace WELTETIX.TV.Assistant
{
	public class AvInput : IAvInput, INotifyPropertyChanged, IComparable<IAvInput>
	{
		#region private fields
		private string m_DisplayName;
		private string m_InputName;
		private string m_SourceName;
		private string m_ActiveAudioInput;
		private IList<string> m_AudioInputs = new List<string>();
		private WELTETIX.TV.Configuration.IInputConfig m_InputConfig;
		#endregion

		#region public properties
		public event PropertyChangedEventHandler PropertyChanged;
		public string DisplayName
		{
			get { return m_DisplayName; }
			set
			{
				m_DisplayName = value;
				// Notifies on every assignment, unlike ActiveAudioInput and InputConfig, which
				// notify only on a change.
				OnPropertyChanged("DisplayName");
			}
		}
		public string InputName
		{
			get { return m_InputName; }
			set { m_InputName = value; }
		}
		public string SourceName
		{
			get { return m_SourceName; }
			set { m_SourceName = value; }
		}
		public string ActiveAudioInput
		{
			get { return m_ActiveAudioInput; }
			set
			{
				// Listeners are told only when the value really changes, so setting the same audio
				// input again raises nothing.
				if (m_ActiveAudioInput != value)
				{
					m_ActiveAudioInput = value;
					OnPropertyChanged("ActiveAudioInput");
				}
			}
		}
		public IList<string> AudioInputs
		{
			get { return m_AudioInputs; }
		}
		public WELTETIX.TV.Configuration.IInputConfig InputConfig
		{
			get { return m_InputConfig; }
			set
			{
				// Reference comparison: reassigning the same config object raises no event.
				if ((m_InputConfig != value))
				{
					m_InputConfig = value;
					OnPropertyChanged("InputConfig");
				}
			}
		}
		#endregion

		#region protected methodes
		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion

		#region IComparable Members
		public int CompareTo(IAvInput other)
		{
			// Source names decide only when input names are equal; for example "AV1"/"B" sorts
			// after "AV1"/"A".
			int result = string.Compare(InputName, other.InputName);
			if (result == 0)
			{
				result = string.Compare(SourceName, other.SourceName);
			}
			return result;
		}
		#endregion

		#region System.Object override's
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("AvInput ");
			sb.AppendFormat("Name: {0}\n  ActiveAudioInput: {1}\n  AudioInputs: ",
				m_InputName, m_ActiveAudioInput);
			// The list is created with the object and has no setter, so this guard does not
			// trigger for values set through this class.
			if (m_AudioInputs != null)
			{
				foreach (string str in m_AudioInputs)
				{
					sb.AppendFormat("{0} - ", str);
				}
			}
			return sb.ToString();
		}
		#endregion
	}
}
