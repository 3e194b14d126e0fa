/*
 * Builds localized WPF menu items for the TV window's context menu, including two submenus whose
 * items carry an enum value as their command parameter and show a check mark bound to the matching
 * current value. The window aspect ratio submenu reads and shows the TvWindowResizeBehavior
 * setting of App.Current.SettingsBag. When the caller passes CmdSetWindowAspectRatio to it, the
 * handler registered by AddBindings writes the chosen value back into that setting. For the
 * display mode submenu, both the command and the IVideoView whose DisplayMode is shown come from
 * the caller.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using WELTETIX.WPFCoreMedia;
using WELTETIX.Misc.Media;
using WELTETIX.Translation;

namespace TvApp
{
   /// <summary>
   /// Helper for building context menu items of the TV window.
   /// </summary>
   public class ContextMenuHelper
   {
      /// <summary>
      /// Its parameter must be a boxed WPFPlayerWindowResizeBehavior, because
      /// ExecuteSetWindowAspectRatio casts it directly and any other type would throw
      /// InvalidCastException.
      /// </summary>
      public static RoutedCommand CmdSetWindowAspectRatio = new RoutedCommand();

      public static void AddBindings(CommandBindingCollection commands)
      {
         // The commands only execute if this binding sits in a CommandBindingCollection on the
         // route of the element that raises the command.
         commands.Add(new CommandBinding(CmdSetWindowAspectRatio, ExecuteSetWindowAspectRatio));
      }

      private static void ExecuteSetWindowAspectRatio(object sender, ExecutedRoutedEventArgs e)
      {
         // Marking the event handled stops the routed command from bubbling on to further
         // bindings.
         e.Handled = true;
         App.Current.SettingsBag.TvWindowResizeBehavior = (WPFPlayerWindowResizeBehavior)e.Parameter;
      }

      public static MenuItem BuildMenuItem(string textKey, ICommand command)
      {
         return BuildMenuItem(textKey, command, null);
      }

      public static MenuItem BuildMenuItem(string textKey, ICommand command, object commandParameter)
      {
         MenuItem item = new MenuItem();
         item.Header = Translator.Global.Localize(textKey);
         // Header-only items, such as the submenu roots built with a null command, get just the
         // localized text.
         if (command != null)
         {
            item.Command = command;
            // A null parameter leaves CommandParameter unset rather than assigning null
            // explicitly.
            if (commandParameter != null)
               item.CommandParameter = commandParameter;
         }
         return item;
      }

      public static MenuItem BuildMenuWindowAspectRatio(RoutedCommand command)
      {
         WPFPlayerWindowResizeBehavior[] behaviors = new WPFPlayerWindowResizeBehavior[]
         {
            WPFPlayerWindowResizeBehavior.Free,
            WPFPlayerWindowResizeBehavior.KeepAspectRatio,
            WPFPlayerWindowResizeBehavior.AdjustToVideo
         };

         MenuItem menu = BuildMenuItem("TvMenu.WindowAspectRatio", null);
         foreach (WPFPlayerWindowResizeBehavior behavior in behaviors)
         {
            // The translation key is built from the enum name, e.g. Free gives
            // "WPFPlayerWindowResizeBehavior.Free".
            MenuItem item = BuildMenuItem("WPFPlayerWindowResizeBehavior." + behavior.ToString(), command, behavior);
            // Every item binds to the same setting, and only the converter parameter differs, so
            // each item's check state is computed from the shared value against its own behavior.
            Binding b = new Binding("TvWindowResizeBehavior");
            b.Source = App.Current.SettingsBag;
            b.Converter = new WELTETIX.WPFCore.IntEqualValueConverter();
            b.ConverterParameter = behavior;
            item.SetBinding(MenuItem.IsCheckedProperty, b);
            menu.Items.Add(item);
         }
         return menu;
      }

      public static MenuItem BuildMenuDisplayMode(RoutedCommand command, IVideoView videoView)
      {
         DisplayMode[] modes = new DisplayMode[]
         {
            DisplayMode.Normal,
            DisplayMode.Zoom,
            DisplayMode.Stretch,
            DisplayMode.Letterbox,
            DisplayMode.PanScan
         };

         MenuItem menu = BuildMenuItem("TvMenu.DisplayMode", null);
         foreach (DisplayMode mode in modes)
         {
            // The key follows the enum name, e.g. Zoom gives "DisplayMode.Zoom".
            MenuItem item = BuildMenuItem("DisplayMode." + mode.ToString(), command, mode);
            Binding b = new Binding("DisplayMode");
            // The source is the given view, so the check marks follow that view's DisplayMode and
            // not a stored setting.
            b.Source = videoView;
            b.Converter = new WELTETIX.WPFCore.IntEqualValueConverter();
            b.ConverterParameter = mode;
            item.SetBinding(MenuItem.IsCheckedProperty, b);
            menu.Items.Add(item);
         }
         return menu;
      }
   }
}
