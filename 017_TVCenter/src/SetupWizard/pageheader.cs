/*
 * Implements a wizard page header control that shows a title and a progress text. The progress
 * text comes from the localized "SetupWizard.Progress" format string filled with Step and
 * StepCount. It is rebuilt whenever either value changes and once in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace TvApp.SetupWizard
{
	public partial class PageHeader : System.Windows.Controls.UserControl
	{
		public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(PageHeader), new UIPropertyMetadata(null));
		public string Title
		{
			get { return (string)GetValue(TitleProperty); }
			set { SetValue(TitleProperty, value); }
		}

		/// <summary>
		/// Step and StepCount both register OnProgressChanged, so setting either one rebuilds
		/// ProgressText.
		/// </summary>
		public static readonly DependencyProperty StepProperty = DependencyProperty.Register("Step", typeof(double), typeof(PageHeader), new UIPropertyMetadata((double)0.0,new PropertyChangedCallback(OnProgressChanged)));
		public double Step
		{
			get { return (double)GetValue(StepProperty); }
			set { SetValue(StepProperty, value); }
		}

		public static readonly DependencyProperty StepCountProperty = DependencyProperty.Register("StepCount", typeof(double), typeof(PageHeader), new UIPropertyMetadata((double)4.0, new PropertyChangedCallback(OnProgressChanged)));
		public double StepCount
		{
			get { return (double)GetValue(StepCountProperty); }
			set { SetValue(StepCountProperty, value); }
		}

		public static readonly DependencyProperty ProgressTextProperty = DependencyProperty.Register("ProgressText", typeof(string), typeof(PageHeader), new UIPropertyMetadata(null));
		public string ProgressText
		{
			get { return (string)GetValue(ProgressTextProperty); }
			set { SetValue(ProgressTextProperty, value); }
		}

		static void OnProgressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((PageHeader)d).UpdateProgressText();
		}

		void UpdateProgressText()
		{
            // Step fills placeholder {0} and StepCount fills {1}. With the defaults, these are "0"
            // and "4". Both numbers are converted with the current culture's ToString.
            ProgressText =  string.Format(((WELTETIX.Translation.ITranslate)WELTETIX.Translation.Translator.Global).Localize("SetupWizard.Progress"), Step.ToString(), StepCount.ToString());
		}

		public PageHeader()
		{
			InitializeComponent();
			// The change callback only fires when a value changes. Without this call, ProgressText
			// would stay null until Step or StepCount is set.
			UpdateProgressText();
		}
	}
}
