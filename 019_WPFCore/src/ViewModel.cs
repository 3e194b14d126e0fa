using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace WELTETIX.WPFCore
{
    /// <summary>Base of the view models. Commands registered here are executed for any element whose DataContext is this
    /// model (a class command binding on FrameworkElement hands them on), or directly through Can/ExecuteCommand.</summary>
    public class ViewModel : System.Windows.Threading.DispatcherObject, INotifyPropertyChanged
    {
        private sealed class Handler
        {
            public Func<object, bool> CanExecute;
            public Action<object> Execute;
        }

        /// <summary>
        /// Shared by every model, so each command gets one class binding on FrameworkElement for
        /// the whole process. Registering it again for a later model would add a second binding for
        /// the same command.
        /// </summary>
        private static readonly HashSet<ICommand> s_ClassBound = new HashSet<ICommand>();
        private readonly Dictionary<ICommand, Handler> m_Commands = new Dictionary<ICommand, Handler>();

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RegisterCommand(ICommand command, Action<object> execute)
        {
            RegisterCommand(command, null, execute);
        }

        protected void RegisterCommand(ICommand command, Func<object, bool> canExecute, Action<object> execute)
        {
            // Registering the same command again on this model replaces its earlier handler.
            m_Commands[command] = new Handler { CanExecute = canExecute, Execute = execute };
            // Locked because the set is static and shared by all models, whichever dispatcher
            // thread they belong to.
            lock (s_ClassBound)
            {
                if (s_ClassBound.Add(command))
                    CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement), new CommandBinding(command, OnExecuted, OnCanExecute));
            }
        }

        /// <param name="handled">Set when this model has the command.</param>
        public bool CanExecuteCommand(ICommand command, object parameter, out bool handled)
        {
            Handler h;
            handled = m_Commands.TryGetValue(command, out h);
            // A null CanExecute means the command is enabled whenever it is registered here.
            return handled && (h.CanExecute == null || h.CanExecute(parameter));
        }

        public void ExecuteCommand(ICommand command, object parameter, ref bool handled)
        {
            Handler h;
            // The handled flag is left as the caller set it when this model lacks the command.
            if (!m_Commands.TryGetValue(command, out h)) return;
            h.Execute(parameter);
            handled = true;
        }

        private static ViewModel ModelOf(object sender)
        {
            var element = sender as FrameworkElement;
            // Only the sender's own DataContext is examined. A model set on an ancestor reaches
            // the sender through DataContext inheritance.
            return element != null ? element.DataContext as ViewModel : null;
        }

        private static void OnCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            ViewModel model = ModelOf(sender);
            bool handled;
            if (model == null) return;
            bool canExecute = model.CanExecuteCommand(e.Command, e.Parameter, out handled);
            // Leaving e.Handled unset lets the query keep routing to other bindings.
            if (!handled) return;
            e.CanExecute = canExecute;
            e.Handled = true;
        }

        private static void OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel model = ModelOf(sender);
            bool handled = false;
            // A registered but disabled command still leaves handled true, so the event stops here
            // without running anything.
            if (model != null && model.CanExecuteCommand(e.Command, e.Parameter, out handled)) model.ExecuteCommand(e.Command, e.Parameter, ref handled);
            e.Handled = handled;
        }
    }
}
