/*
 * Code-behind for the OsdInputInfo user control: the constructor builds the XAML-defined content
 * and subscribes the control to its own Loaded and Unloaded events.
 */
using System.Windows;
using System.Windows.Controls;
using WELTETIX.WPFCore;
using WELTETIX.TV;
using WELTETIX.Translation;

namespace TvApp
{
   /// <summary>
   /// Interaction logic for OsdInputInfo.xaml
   /// </summary>
   public partial class OsdInputInfo : UserControl
   {

      /// <summary>
      /// Constructor
      /// </summary>
      public OsdInputInfo()
      {
         // This must run first, so the XAML content exists before the event handlers are attached.
         InitializeComponent();
         this.Loaded += OnLoaded;
         this.Unloaded += OnUnloaded;
      }

      private void OnLoaded(object sender, RoutedEventArgs e)
      {
      }

      private void OnUnloaded(object sender, RoutedEventArgs e)
      {
      }

   }
}
