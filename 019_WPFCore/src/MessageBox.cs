using System.Windows;
using System.Windows.Controls;
using WELTETIX.Misc.Util;
using WELTETIX.Translation;

namespace WELTETIX.WPFCore
{
    /// <summary>
    /// Represents a message box which can optionally remember the choice made by the user when the dialog 
    /// was displayed. If the dialog was never shown to the user because that information has been stored, 
    /// the method will return immediately with the last chosen answer. To reset that information call 
    /// the <see cref="MessageBox.ResetDontAskAgain()"/> method.
    /// </summary>
    public class MessageBox : Window
    {
        /// <summary>
        /// Used to remember settings.
        /// </summary>
        private const string cDontAskAgain = "DontAskAgain.";

        /// <summary>
        /// Initializes the <see cref="MessageBox"/> class.
        /// </summary>
        static MessageBox()
        {
            // Tell the runtime that we want to take on the task of styling ourselves...
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(MessageBox),
                new FrameworkPropertyMetadata(typeof(MessageBox)));
        }

        /// <summary>
        /// Shows the specified message box.
        /// </summary>
        /// <param name="messageBoxText">The message box text.</param>
        /// <returns></returns>
        public static MessageBoxResult Show(string messageBoxText)
        {
            // Only OK is shown here, so OK is also the default result.
            return ShowCore(null, null, messageBoxText, null, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
        }

        /// <summary>
        /// Shows the specified message box.
        /// </summary>
        /// <param name="messageBoxText">The message box text.</param>
        /// <param name="caption">Caption of the message box.</param>
        /// <returns></returns>
        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            return ShowCore(null, null, messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
        }

        /// <summary>
        /// Shows the specified message box.
        /// </summary>
        /// <param name="owner">The owner <see cref="System.Windows.Window"/>.</param>
        /// <param name="messageBoxText">The message box text.</param>
        /// <returns></returns>
        public static MessageBoxResult Show(System.Windows.Window owner, string messageBoxText)
        {
            // Same as the text-only overload, but centred on the owner window.
            return ShowCore(null, owner, messageBoxText, null, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
        }

        /// <summary>
        /// Shows the specified message box.
        /// </summary>
        /// <param name="messageBoxText">The message box text.</param>
        /// <param name="caption">Caption of the message box.</param>
        /// <param name="button">Buttons drawn on the message box.</param>
        /// <returns></returns>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            // The caller chooses the buttons, so the default is None rather than OK, because OK
            // may not be one of them.
            return ShowCore(null, null, messageBoxText, caption, button, MessageBoxImage.None, MessageBoxResult.None);
        }

        /// <summary>
        /// Shows the specified message box.
        /// </summary>
        /// <param name="owner">The owner <see cref="System.Windows.Window"/>.</param>
        /// <param name="messageBoxText">The message box text.</param>
        /// <param name="caption">Caption of the message box.</param>
        /// <returns></returns>
        public static MessageBoxResult Show(System.Windows.Window owner, string messageBoxText, string caption)
        {
            return ShowCore(null, owner, messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
        }

        /// <summary>
        /// Shows the specified message box.
        /// </summary>
        /// <param name="messageBoxText">The message box text.</param>
        /// <param name="caption">Caption of the message box.</param>
        /// <param name="button">Buttons drawn on the message box.</param>
        /// <param name="icon">Icon drawn on the message box.</param>
        /// <returns></returns>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return ShowCore(null, null, messageBoxText, caption, button, icon, MessageBoxResult.None);
        }

        /// <summary>
        /// Shows the specified message box.
        /// </summary>
        /// <param name="owner">The owner <see cref="System.Windows.Window"/>.</param>
        /// <param name="messageBoxText">The message box text.</param>
        /// <param name="caption">Caption of the message box.</param>
        /// <param name="button">Buttons drawn on the message box.</param>
        /// <returns></returns>
        public static MessageBoxResult Show(System.Windows.Window owner, string messageBoxText, string caption, MessageBoxButton button)
        {
            return ShowCore(null, owner, messageBoxText, caption, button, MessageBoxImage.None, MessageBoxResult.None);
        }

        /// <summary>
        /// Shows the specified message box.
        /// </summary>
        /// <param name="messageBoxText">The message box text.</param>
        /// <param name="caption">Caption of the message box.</param>
        /// <param name="button">Buttons drawn on the message box.</param>
        /// <param name="icon">Icon drawn on the message box.</param>
        /// <param name="defaultResult">Default result of the dialog box.</param>
        /// <returns></returns>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return ShowCore(null, null, messageBoxText, caption, button, icon, defaultResult);
        }
        /// <summary>
        /// Same as the overload above, but without an icon.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxResult defaultResult)
        {
            return ShowCore(null, null, messageBoxText, caption, button, MessageBoxImage.None, defaultResult);
        }

        /// <summary>
        /// Shows the specified message box.
        /// </summary>
        /// <param name="owner">The owner <see cref="System.Windows.Window"/>.</param>
        /// <param name="messageBoxText">The message box text.</param>
        /// <param name="caption">Caption of the message box.</param>
        /// <param name="button">Buttons drawn on the message box.</param>
        /// <param name="icon">Icon drawn on the message box.</param>
        /// <returns></returns>
        public static MessageBoxResult Show(System.Windows.Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return ShowCore(null, owner, messageBoxText, caption, button, icon, MessageBoxResult.None);
        }

        /// <summary>
        /// Shows the specified message box.
        /// </summary>
        /// <param name="owner">The owner <see cref="System.Windows.Window"/>.</param>
        /// <param name="messageBoxText">The message box text.</param>
        /// <param name="caption">Caption of the message box.</param>
        /// <param name="button">Buttons drawn on the message box.</param>
        /// <param name="defaultResult">Default result of the dialog box.</param>
        /// <returns></returns>
        public static MessageBoxResult Show(System.Windows.Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxResult defaultResult)
        {
            return ShowCore(null, owner, messageBoxText, caption, button, MessageBoxImage.None, defaultResult);
        }

        /// <summary>
        /// The full overload without remembering: every argument is passed through, and the dialog
        /// is always shown.
        /// </summary>
        public static MessageBoxResult Show(System.Windows.Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return ShowCore(null, owner, messageBoxText, caption, button, icon, defaultResult);
        }

        /// <summary>
        /// Shows the specified message box.
        /// </summary>
        /// <param name="dontAskAgainId">If this is set to non-null, then the message box will remember the result and optional
        /// not show the dialog if the user has previously chosen that result. To reset that information 
        /// call the <see cref="MessageBox.ResetDontAskAgain()"/> method.</param>
        /// <param name="messageBoxText">The message box text.</param>
        /// <param name="caption">Caption of the message box.</param>
        /// <returns></returns>
        public static MessageBoxResult Show(string dontAskAgainId, string messageBoxText, string caption)
        {
            // Three strings always bind here, so the first is taken as the id, not the text. A
            // literal null first argument matches both this and the Window overload, so the call
            // is ambiguous unless it is cast.
            return ShowCore(dontAskAgainId, null, messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
        }

        /// <summary>
        /// Shows the specified message box.
        /// </summary>
        /// <param name="dontAskAgainId">If this is set to non-null, then the message box will remember the result and optional
        /// not show the dialog if the user has previously chosen that result. To reset that information 
        /// call the <see cref="MessageBox.ResetDontAskAgain()"/> method.</param>
        /// <param name="owner">The owner <see cref="System.Windows.Window"/>.</param>
        /// <param name="messageBoxText">The message box text.</param>
        /// <returns></returns>
        public static MessageBoxResult Show(string dontAskAgainId, System.Windows.Window owner, string messageBoxText)
        {
            // A literal null first argument also matches Show(Window, string, string). The call
            // must cast it to string or Window to compile.
            return ShowCore(dontAskAgainId, owner, messageBoxText, null, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
        }

        /// <summary>
        /// Shows the specified message box.
        /// </summary>
        /// <param name="dontAskAgainId">If this is set to non-null, then the message box will remember the result and optional
        /// not show the dialog if the user has previously chosen that result. To reset that information 
        /// call the <see cref="MessageBox.ResetDontAskAgain()"/> method.</param>
        /// <param name="messageBoxText">The message box text.</param>
        /// <param name="caption">Caption of the message box.</param>
        /// <param name="button">Buttons drawn on the message box.</param>
        /// <returns></returns>
        public static MessageBoxResult Show(string dontAskAgainId, string messageBoxText, string caption, MessageBoxButton button)
        {
            // Default result None, as with every overload that takes caller-chosen buttons.
            return ShowCore(dontAskAgainId, null, messageBoxText, caption, button, MessageBoxImage.None, MessageBoxResult.None);
        }

        /// <summary>
        /// Shows the specified message box.
        /// </summary>
        /// <param name="dontAskAgainId">If this is set to non-null, then the message box will remember the result and optional
        /// not show the dialog if the user has previously chosen that result. To reset that information 
        /// call the <see cref="MessageBox.ResetDontAskAgain()"/> method.</param>
        /// <param name="owner">The owner <see cref="System.Windows.Window"/>.</param>
        /// <param name="messageBoxText">The message box text.</param>
        /// <param name="caption">Caption of the message box.</param>
        /// <returns></returns>
        public static MessageBoxResult Show(string dontAskAgainId, System.Windows.Window owner, string messageBoxText, string caption)
        {
            // Only OK is possible, so a remembered answer here can only be OK (or whatever was
            // stored under the same id elsewhere).
            return ShowCore(dontAskAgainId, owner, messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
        }

        /// <summary>
        /// Shows the specified message box.
        /// </summary>
        /// <param name="dontAskAgainId">If this is set to non-null, then the message box will remember the result and optional
        /// not show the dialog if the user has previously chosen that result. To reset that information 
        /// call the <see cref="MessageBox.ResetDontAskAgain()"/> method.</param>
        /// <param name="messageBoxText">The message box text.</param>
        /// <param name="caption">Caption of the message box.</param>
        /// <param name="button">Buttons drawn on the message box.</param>
        /// <param name="icon">Icon drawn on the message box.</param>
        /// <returns></returns>
        public static MessageBoxResult Show(string dontAskAgainId, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return ShowCore(dontAskAgainId, null, messageBoxText, caption, button, icon, MessageBoxResult.None);
        }

        /// <summary>
        /// Shows the specified message box.
        /// </summary>
        /// <param name="dontAskAgainId">If this is set to non-null, then the message box will remember the result and optional
        /// not show the dialog if the user has previously chosen that result. To reset that information 
        /// call the <see cref="MessageBox.ResetDontAskAgain()"/> method.</param>
        /// <param name="owner">The owner <see cref="System.Windows.Window"/>.</param>
        /// <param name="messageBoxText">The message box text.</param>
        /// <param name="caption">Caption of the message box.</param>
        /// <param name="button">Buttons drawn on the message box.</param>
        /// <returns></returns>
        public static MessageBoxResult Show(string dontAskAgainId, System.Windows.Window owner, string messageBoxText, string caption, MessageBoxButton button)
        {
            return ShowCore(dontAskAgainId, owner, messageBoxText, caption, button, MessageBoxImage.None, MessageBoxResult.None);
        }

        /// <summary>
        /// Shows the specified message box.
        /// </summary>
        /// <param name="dontAskAgainId">If this is set to non-null, then the message box will remember the result and optional
        /// not show the dialog if the user has previously chosen that result. To reset that information 
        /// call the <see cref="MessageBox.ResetDontAskAgain()"/> method.</param>
        /// <param name="messageBoxText">The message box text.</param>
        /// <param name="caption">Caption of the message box.</param>
        /// <param name="button">Buttons drawn on the message box.</param>
        /// <param name="icon">Icon drawn on the message box.</param>
        /// <param name="defaultResult">Default result of the dialog box.</param>
        /// <returns></returns>
        public static MessageBoxResult Show(string dontAskAgainId, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return ShowCore(dontAskAgainId, null, messageBoxText, caption, button, icon, defaultResult);
        }

        /// <summary>
        /// Like the overload above, but with no icon.
        /// </summary>
        public static MessageBoxResult Show(string dontAskAgainId, string messageBoxText, string caption, MessageBoxButton button, MessageBoxResult defaultResult)
        {
            return ShowCore(dontAskAgainId, null, messageBoxText, caption, button, MessageBoxImage.None, defaultResult);
        }

        /// <summary>
        /// Shows the specified message box.
        /// </summary>
        /// <param name="dontAskAgainId">If this is set to non-null, then the message box will remember the result and optional
        /// not show the dialog if the user has previously chosen that result. To reset that information 
        /// call the <see cref="MessageBox.ResetDontAskAgain()"/> method.</param>
        /// <param name="owner">The owner <see cref="System.Windows.Window"/>.</param>
        /// <param name="messageBoxText">The message box text.</param>
        /// <param name="caption">Caption of the message box.</param>
        /// <param name="button">Buttons drawn on the message box.</param>
        /// <param name="icon">Icon drawn on the message box.</param>
        /// <returns></returns>
        public static MessageBoxResult Show(string dontAskAgainId, System.Windows.Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return ShowCore(dontAskAgainId, owner, messageBoxText, caption, button, icon, MessageBoxResult.None);
        }

        /// <summary>
        /// Shows the specified message box.
        /// </summary>
        /// <param name="dontAskAgainId">If this is set to non-null, then the message box will remember the result and optional
        /// not show the dialog if the user has previously chosen that result. To reset that information 
        /// call the <see cref="MessageBox.ResetDontAskAgain()"/> method.</param>
        /// <param name="owner">The owner <see cref="System.Windows.Window"/>.</param>
        /// <param name="messageBoxText">The message box text.</param>
        /// <param name="caption">Caption of the message box.</param>
        /// <param name="button">Buttons drawn on the message box.</param>
        /// <param name="defaultResult">Default result of the dialog box.</param>
        /// <returns></returns>
        public static MessageBoxResult Show(string dontAskAgainId, System.Windows.Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxResult defaultResult)
        {
            return ShowCore(dontAskAgainId, owner, messageBoxText, caption, button, MessageBoxImage.None, defaultResult);
        }

        /// <summary>
        /// The most complete overload. Every other Show is this call with some arguments fixed.
        /// </summary>
        public static MessageBoxResult Show(string dontAskAgainId, System.Windows.Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            return ShowCore(dontAskAgainId, owner, messageBoxText, caption, button, icon, defaultResult);
        }

        /// <summary>
        /// Gets whether the dialog will be shown to the user.
        /// </summary>
        /// <param name="name">The string passed to the dontAskAgainId param of the <c>Show()</c> method.</param>
        /// <returns></returns>
        public static MessageBoxResult GetDontAskAgain(string name)
        {
            // Settings come from the service lookup on every call. Nothing is cached, so a
            // settings service registered later is picked up.
            ISettings settings = PublicInterface.Get<ISettings>();

            if(settings == null)
            {
                // Without a settings service nothing can be remembered. None makes ShowCore show
                // the dialog.
                return MessageBoxResult.None;
            }

            // The key is the prefix plus the id, for example "DontAskAgain.SaveChanges". The
            // result is stored as an int and cast back, and the fallback None means "not
            // remembered".
            return (MessageBoxResult)settings.Get(cDontAskAgain + name, (int)MessageBoxResult.None);
        }

        /// <summary>
        /// Sets the result that the dialog should remember, so it won't be asked agagin.
        /// </summary>
        /// <param name="name">The string passed to the dontAskAgainId param of the <c>Show()</c> method.</param>
        /// <param name="result">The result to remember.</param>
        public static void SetDontAskAgain(string name, MessageBoxResult result)
        {
            // Without a settings service the call does nothing, and the dialog keeps being shown.
            ISettings settings = PublicInterface.Get<ISettings>();

            if(settings != null)
            {
                // Stored in the System settings scope as the int value of the enum. Storing None
                // makes GetDontAskAgain report nothing remembered.
                settings.Set(cDontAskAgain + name, (int)result, SettingsType.System);
            }
        }

        /// <summary>
        /// Removes any memory of the specified dialog box.
        /// </summary>
        /// <param name="name">The string passed to the dontAskAgainId param of the <c>Show()</c> method.</param>
        public static void ResetDontAskAgain(string name)
        {
            ISettings settings = PublicInterface.Get<ISettings>();

            if(settings != null)
            {
                // Uses the same prefixed key as Get and Set, so name must be the exact id given to
                // Show.
                settings.Remove(cDontAskAgain + name);
            }
        }

        /// <summary>
        /// Delete all memory of dialog box results.
        /// </summary>
        public static void ResetDontAskAgain()
        {
            ISettings settings = PublicInterface.Get<ISettings>();

            if (settings != null)
            {
                // The prefix followed by "*" is the one place a pattern is passed instead of a
                // single id. It is meant to cover every id stored with the prefix.
                settings.Remove(cDontAskAgain + "*");
            }
        }

        /// <summary>
        /// All Show overloads end here. A non-empty dontAskAgainId with a stored answer returns
        /// that answer at once and no window is created; otherwise the dialog is shown modally and
        /// its result is returned.
        /// </summary>
        private static MessageBoxResult ShowCore(string dontAskAgainId, System.Windows.Window owner, string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult)
        {
            // Null and empty ids both skip the lookup, so an empty string can't be used to
            // remember an answer.
            if(string.IsNullOrEmpty(dontAskAgainId) == false)
            {
                MessageBoxResult result = GetDontAskAgain(dontAskAgainId);

                // None is the marker for "nothing remembered". A stored None is therefore treated
                // the same as no entry, and the dialog is shown again.
                if(result != MessageBoxResult.None)
                {
                    return result;
                }
            }

            // The id is passed on to the view along with the text. The view, not this method,
            // holds the result the user picks.
            var view = new MessageBoxView(dontAskAgainId, messageBoxText, button, icon, defaultResult);
            // A null caption becomes an empty title. Owner may be null, which happens in every
            // overload without an owner parameter.
            var window = new MessageBox() { Title = caption == null ? "" : caption, WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = owner, Content = view };

            // ShowDialog blocks until the window closes, so the view's result is read only after
            // the user has answered.
            window.ShowDialog();

            // Returns whatever the view holds when the window closes, including when it was closed
            // without pressing a button.
            return view.MessageBoxResult;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageBox"/> class.
        /// </summary>
        internal MessageBox()
        {
            // The window is sized to the view, not by the user. SizeToContent takes its size from
            // the content set in ShowCore.
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            // Only the owner's taskbar entry stays visible while the modal dialog is open.
            ShowInTaskbar = false;
        }
    }
}
