/*
 * Provides a dialog window that puts arbitrary content above a templated button row and closes
 * through two routed commands. Any element inside the dialog that raises CmdOK or CmdCancel
 * reaches Finish through class command bindings. Finish asks the OnOK override and then an
 * IStandardDialogClient content for approval before setting DialogResult. UpdateButtons sets the
 * buttons' localized labels and visibility. It runs both when the template is applied and when
 * StandardDialogButtons changes, because either can happen first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using WELTETIX.Translation;

namespace WELTETIX.WPFCore
{
    public enum StandardDialogButtons
    {
        Ok,
        /// <summary>
        /// Alias of Ok with the same value, so the two compare equal.
        /// </summary>
        OK = Ok,
        OkCancel,
        Close,
    }

    /// <summary>Content of a StandardDialog that may veto closing (e.g. validate its input first).</summary>
    public interface IStandardDialogClient
    {
        /// <param name="dialogResult">true for OK, false for Cancel or Close.</param>
        /// <returns>true to close the dialog.</returns>
        bool AllowClose(bool dialogResult);
    }

    /// <summary>A dialog window showing its content above a row of OK/Cancel or Close buttons.</summary>
    [TemplatePart(Name = "PART_ButtonOK", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_ButtonCancel", Type = typeof(ButtonBase))]
    public class StandardDialog : Window
    {
        public static readonly RoutedCommand CmdOK = new RoutedCommand("OK", typeof(StandardDialog));
        public static readonly RoutedCommand CmdCancel = new RoutedCommand("Cancel", typeof(StandardDialog));
        /// <summary>
        /// Defaults to OkCancel; every change calls UpdateButtons, which skips a button the
        /// template has not supplied yet.
        /// </summary>
        public static readonly DependencyProperty StandardDialogButtonsProperty =
            DependencyProperty.Register("StandardDialogButtons", typeof(StandardDialogButtons), typeof(StandardDialog),
            new FrameworkPropertyMetadata(StandardDialogButtons.OkCancel, (d, e) => ((StandardDialog)d).UpdateButtons()));

        /// <summary>
        /// Null until OnApplyTemplate finds the PART_ names, and null for good if the template
        /// lacks them.
        /// </summary>
        private ButtonBase m_ButtonOK, m_ButtonCancel;

        static StandardDialog()
        {
            // Makes the default style keyed by StandardDialog apply, which is where the button
            // row's template comes from.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(StandardDialog), new FrameworkPropertyMetadata(typeof(StandardDialog)));
            // Class bindings serve every StandardDialog, so a button inside one needs only its
            // Command set, with no per-instance binding.
            CommandManager.RegisterClassCommandBinding(typeof(StandardDialog), new CommandBinding(CmdOK, (s, e) => ((StandardDialog)s).Finish(true)));
            CommandManager.RegisterClassCommandBinding(typeof(StandardDialog), new CommandBinding(CmdCancel, (s, e) => ((StandardDialog)s).Finish(false)));
        }

        /// <summary>
        /// Sizes the window to its content and centers it on owner, or on the screen when owner is
        /// null.
        /// </summary>
        public static StandardDialog CreateForFixedContent(string title, object content, System.Windows.Window owner)
        {
            return new StandardDialog
            {
                Title = title,
                Content = content,
                Owner = owner,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen,
            };
        }

        public StandardDialogButtons StandardDialogButtons
        {
            get { return (StandardDialogButtons)GetValue(StandardDialogButtonsProperty); }
            set { SetValue(StandardDialogButtonsProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_ButtonOK = GetTemplateChild("PART_ButtonOK") as ButtonBase;
            m_ButtonCancel = GetTemplateChild("PART_ButtonCancel") as ButtonBase;
            UpdateButtons();
        }

        /// <summary>Called before the dialog closes with OK; false keeps it open.</summary>
        protected virtual bool OnOK()
        {
            return true;
        }

        private void Finish(bool ok)
        {
            // OnOK is consulted only for OK; Cancel and Close skip it but still reach the
            // content's AllowClose.
            if (ok && !OnOK()) return;
            var client = Content as IStandardDialogClient;
            if (client != null && !client.AllowClose(ok)) return;
            // Setting DialogResult closes a window opened with ShowDialog; on one opened with Show
            // it throws, so that case falls back to Close.
            try { DialogResult = ok; }
            catch (InvalidOperationException) { Close(); } // shown modeless
        }

        private void UpdateButtons()
        {
            // Labels go through the global translator each time the buttons update.
            ITranslate t = Translator.Global;
            StandardDialogButtons buttons = StandardDialogButtons;
            if (m_ButtonOK != null)
            {
                m_ButtonOK.Content = t.Localize("OK");
                // Close mode hides OK and relabels Cancel as Close, Ok mode hides Cancel, and
                // OkCancel shows both.
                m_ButtonOK.Visibility = buttons == StandardDialogButtons.Close ? Visibility.Collapsed : Visibility.Visible;
            }
            if (m_ButtonCancel != null)
            {
                m_ButtonCancel.Content = t.Localize(buttons == StandardDialogButtons.Close ? "Close" : "Cancel");
                m_ButtonCancel.Visibility = buttons == StandardDialogButtons.Ok ? Visibility.Collapsed : Visibility.Visible;
            }
        }
    }
}
