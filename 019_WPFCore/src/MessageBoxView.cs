/*
 * Shows the message, an optional don't-ask-again checkbox and up to three buttons inside the
 * dialog window built by MessageBox.ShowCore, and records which button closed it. The constructor
 * only stores the arguments. OnApplyTemplate later looks up the named template parts, fills in the
 * text and localized labels, and tags each used button with the MessageBoxResult it stands for. A
 * click copies that tag into the result, stores it through MessageBox.SetDontAskAgain when the
 * checkbox is ticked, and closes the host window, after which ShowCore reads MessageBoxResult.
 * Template parts that are missing are skipped.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace WELTETIX.WPFCore
{
    /// <summary>
    /// Represents the view of a <see cref="MessageBox"/> class.
    /// </summary>
    [TemplatePart(Name = "PART_Message", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_CheckBox", Type = typeof(CheckBox))]
    [TemplatePart(Name = "PART_Button1", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Button2", Type = typeof(Button))]
    [TemplatePart(Name = "PART_Button3", Type = typeof(Button))]
    public class MessageBoxView : Control
    {
        /// <summary>
        /// Identifies the Button1Visibility dependency property.
        /// </summary>
        public static readonly DependencyProperty Button1VisibilityProperty = DependencyProperty.Register("Button1Visibility",
            typeof(Visibility), typeof(MessageBoxView),new UIPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Identifies the Button2Visibility dependency property.
        /// </summary>
        public static readonly DependencyProperty Button2VisibilityProperty = DependencyProperty.Register("Button2Visibility",
            typeof(Visibility), typeof(MessageBoxView), new UIPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Identifies the Button3Visibility dependency property.
        /// </summary>
        public static readonly DependencyProperty Button3VisibilityProperty = DependencyProperty.Register("Button3Visibility",
            typeof(Visibility), typeof(MessageBoxView), new UIPropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// Stays at its default value, MessageBoxResult.None, when the window is closed without a
        /// button click, for example from the title bar, so callers then receive None.
        /// </summary>
        private MessageBoxResult m_MessageBoxResult;
        private string m_MessageBoxText;
        private MessageBoxButton m_MessageBoxButton;
        private MessageBoxImage m_MessageBoxImage;
        /// <summary>
        /// Chooses which button gets IsDefault in the multi-button layouts; with None, which
        /// several Show overloads pass, no button there is marked default.
        /// </summary>
        private MessageBoxResult m_DefaultResult;
        /// <summary>
        /// Copied into the checkbox Tag in OnApplyTemplate so that the click handler can store the
        /// answer under this id.
        /// </summary>
        private string m_DontAskAgainId;

        /// <summary>
        /// Assigned in OnApplyTemplate; they stay null until the template is applied, or for good
        /// if the template lacks that part.
        /// </summary>
        private Button m_Button1, m_Button2, m_Button3;
        private TextBlock m_TextBlock;
        private CheckBox m_CheckBox;

        /// <summary>
        /// Initializes the <see cref="MessageBoxView"/> class.
        /// </summary>
        static MessageBoxView()
        {
            // Tell the runtime that we want to take on the task of styling ourselves...
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MessageBoxView),
                new FrameworkPropertyMetadata(typeof(MessageBoxView)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBoxView"/> class.
        /// </summary>
        public MessageBoxView()
        {
            // Supplies sample content so a designer shows a three-button layout; at run time this
            // constructor leaves every field at its default.
            if(DesignerProperties.GetIsInDesignMode(this))
            {
                m_DontAskAgainId = "Test";
                m_MessageBoxText = "This is a test text for design time only!";
                m_MessageBoxButton = MessageBoxButton.YesNoCancel;
                m_MessageBoxImage = MessageBoxImage.None;
                m_DefaultResult = MessageBoxResult.Yes;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBoxView"/> class.
        /// </summary>
        public MessageBoxView(string dontAskAgainId, string messageBoxText, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            // Values are only stored here because the template parts do not exist yet;
            // OnApplyTemplate applies them to the controls.
            m_DontAskAgainId = dontAskAgainId;
            m_MessageBoxText = messageBoxText;
            m_MessageBoxButton = button;
            m_MessageBoxImage = icon;
            m_DefaultResult = defaultResult;
        }

        /// <summary>
        /// Result of the Message Box.
        /// </summary>
        public MessageBoxResult MessageBoxResult
        {
            // Meaningful only after the dialog has closed; MessageBox.ShowCore reads it once
            // ShowDialog returns.
            get { return m_MessageBoxResult; }
        }

        /// <summary>
        /// Button 1 Visibility
        /// </summary>
        public Visibility Button1Visibility
        {
            // Defaults to Collapsed and is set to Visible only by the multi-button layouts in
            // OnApplyTemplate.
            get { return (Visibility)GetValue(Button1VisibilityProperty); }
            set { SetValue(Button1VisibilityProperty, value); }
        }

        /// <summary>
        /// Button 2 Visibility
        /// </summary>
        public Visibility Button2Visibility
        {
            get { return (Visibility)GetValue(Button2VisibilityProperty); }
            set { SetValue(Button2VisibilityProperty, value); }
        }

        /// <summary>
        /// Button 3 Visibility
        /// </summary>
        public Visibility Button3Visibility
        {
            get { return (Visibility)GetValue(Button3VisibilityProperty); }
            set { SetValue(Button3VisibilityProperty, value); }
        }

        /// <summary>
        /// Is invoked whenever application code or internal processes (such as a rebuilding layout pass) call ApplyTemplate.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // GetTemplateChild returns null when the template has no element of that name, so each
            // part is null-checked before use.
            m_Button1 = GetTemplateChild("PART_Button1") as Button;
            m_Button2 = GetTemplateChild("PART_Button2") as Button;
            m_Button3 = GetTemplateChild("PART_Button3") as Button;
            m_TextBlock = GetTemplateChild("PART_Message") as TextBlock;
            m_CheckBox = GetTemplateChild("PART_CheckBox") as CheckBox;

            // All buttons share one handler; the result comes from the clicked button's Tag, not
            // from which slot it occupies.
            if(m_Button1 != null) { m_Button1.Click += OnButtonClick; }
            if(m_Button2 != null) { m_Button2.Click += OnButtonClick; }
            if(m_Button3 != null) { m_Button3.Click += OnButtonClick; }

            if(m_TextBlock != null) { m_TextBlock.Text = m_MessageBoxText; }

            if(m_CheckBox != null)
            {
                // The label is looked up by key through the global translator, so it follows the
                // current language.
                m_CheckBox.Content = Translation.Translator.Global.Localize("DontShowAgain");
                m_CheckBox.Tag = m_DontAskAgainId;

                // Only null hides the checkbox; an empty string leaves it shown.
                if(m_DontAskAgainId == null)
                {
                    m_CheckBox.Visibility = Visibility.Collapsed;
                }
            }

            // Slots fill from the left, with Cancel or No in Button1 and the affirmative answer in
            // the highest used slot; for example, YesNoCancel gives Button1 Cancel, Button2 No and
            // Button3 Yes. Slots the chosen layout does not use are left untouched.
            switch(m_MessageBoxButton)
            {
                // With a single OK button, that button is always the default, whatever
                // m_DefaultResult holds.
                case MessageBoxButton.OK:
                    if(m_Button1 != null)
                    {
                        m_Button1.Content = Translation.Translator.Global.Localize("OK");
                        m_Button1.Tag = MessageBoxResult.OK;
                        m_Button1.Visibility = Visibility.Visible;
                        m_Button1.IsDefault = true;                    
                    }
                    break;
                case MessageBoxButton.OKCancel:
                    if(m_Button1 != null)
                    {
                        m_Button1.Content = Translation.Translator.Global.Localize("Cancel");
                        m_Button1.Tag = MessageBoxResult.Cancel;
                        Button1Visibility = Visibility.Visible;
                        // Example: defaultResult OK makes Button2 the Enter button, and Cancel
                        // makes Button1 the Enter button; any other value leaves neither default.
                        m_Button1.IsDefault = (m_DefaultResult == MessageBoxResult.Cancel);
                        // IsCancel lets Escape click this button, so a keyboard dismissal returns
                        // Cancel instead of None.
                        m_Button1.IsCancel = true;
                    }

                    if(m_Button2 != null)
                    {
                        m_Button2.Content = Translation.Translator.Global.Localize("OK");
                        m_Button2.Tag = MessageBoxResult.OK;
                        Button2Visibility = Visibility.Visible;
                        m_Button2.IsDefault = (m_DefaultResult == MessageBoxResult.OK);
                    }
                    break;
                // No button gets IsCancel in this layout, so Escape does not choose either answer.
                case MessageBoxButton.YesNo:
                    if(m_Button1 != null)
                    {
                        m_Button1.Content = Translation.Translator.Global.Localize("No");
                        m_Button1.Tag = MessageBoxResult.No;
                        Button1Visibility = Visibility.Visible;
                        m_Button1.IsDefault = (m_DefaultResult == MessageBoxResult.No);
                    }

                    if(m_Button2 != null)
                    {
                        m_Button2.Content = Translation.Translator.Global.Localize("Yes");
                        m_Button2.Tag = MessageBoxResult.Yes;
                        Button2Visibility = Visibility.Visible;
                        m_Button2.IsDefault = (m_DefaultResult == MessageBoxResult.Yes);
                    }
                    break;
                case MessageBoxButton.YesNoCancel:
                    if(m_Button1 != null)
                    {
                        m_Button1.Content = Translation.Translator.Global.Localize("Cancel");
                        m_Button1.Tag = MessageBoxResult.Cancel;
                        Button1Visibility = Visibility.Visible;
                        m_Button1.IsDefault = (m_DefaultResult == MessageBoxResult.Cancel);
                        // As in OKCancel, Escape maps to Cancel here.
                        m_Button1.IsCancel = true;
                    }

                    if(m_Button2 != null)
                    {
                        m_Button2.Content = Translation.Translator.Global.Localize("No");
                        m_Button2.Tag = MessageBoxResult.No;
                        Button2Visibility = Visibility.Visible;
                        m_Button2.IsDefault = (m_DefaultResult == MessageBoxResult.No);
                    }

                    if(m_Button3 != null)
                    {
                        m_Button3.Content = Translation.Translator.Global.Localize("Yes");
                        m_Button3.Tag = MessageBoxResult.Yes;
                        Button3Visibility = Visibility.Visible;
                        m_Button3.IsDefault = (m_DefaultResult == MessageBoxResult.Yes);
                    }
                    break;
            }
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // The result is the enum value boxed into the clicked button's Tag by the layout
            // switch.
            m_MessageBoxResult = (MessageBoxResult)((Button)sender).Tag;

            // The answer is stored only when the box is ticked; a later ShowCore call with the
            // same id then returns it without showing the dialog.
            if(m_CheckBox != null && m_CheckBox.IsChecked.Value) { MessageBox.SetDontAskAgain((string)m_CheckBox.Tag, m_MessageBoxResult); }

            // Closing the window ends ShowDialog in MessageBox.ShowCore, which then reads
            // MessageBoxResult.
            Window.GetWindow(this).Close();
        }
    }
}
