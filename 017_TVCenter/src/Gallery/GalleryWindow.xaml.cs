#region Using directives
using System.Windows;
using System.Windows.Controls;
using WELTETIX.TV;
using WELTETIX.TV.MemoryStick;
using WELTETIX.WPFCore;
using WELTETIX.Translation;
using WELTETIX.Misc.Util;
#endregion

namespace TvApp.Gallery
{
   /// <summary>
   /// Interaction logic for GalleryWindow.xaml
   /// </summary>
   public partial class GalleryWindow : WELTETIX.WPFCore.Window
   {
      /// <summary>
      /// The constructor for the gallery window.
      /// </summary>
      public GalleryWindow()
      {
         InitializeComponent();
         this.Loaded += OnLoaded;
      }

      /// <summary>
      /// Just attach the bindings to the view
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void OnLoaded(object sender, RoutedEventArgs e)
      {
         // App.Current is typed as the base Application. If it is not this App, the window gets no
         // shared command and input bindings.
         App app = App.Current as App;
         if (app != null)
            app.AttachCommandAndInputBindings(this);
      }
   }
}
