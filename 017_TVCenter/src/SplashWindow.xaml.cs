using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace TvApp
{
   /// <summary>
   /// Interaction logic for SplashWindow.xaml
   /// </summary>
   public partial class SplashWindow : Window
   {
      private Storyboard m_Storyboard = new Storyboard();

      /// <summary>
      /// The constructor for the splash window
      /// </summary>
      public SplashWindow()
      {
         InitializeComponent();
         // Credits stay hidden until the user scrolls the mouse wheel up.
         m_Credits.Visibility = System.Windows.Visibility.Hidden;
      }

      protected override void OnMouseWheel(MouseWheelEventArgs e)
      {
         base.OnMouseWheel(e);

         // scrolling up/down shows/hides credits
         m_Credits.Visibility = e.Delta > 0 ? Visibility.Visible : Visibility.Hidden;
         // Scrolling down only hides the credits and starts no animation.
         if (m_Credits.IsVisible)
            StartCredits();
      }

      protected override void OnMouseDown(MouseButtonEventArgs e)
      {
         Close();
      }

      private void OnImageMouseDown(object sender, MouseButtonEventArgs e)
      {
         try
         {
            // Any failure to open the page is swallowed, so a click never throws from the splash.
            System.Diagnostics.Process.Start("http://www.tvvendor.example");
         }
         catch
         {
         }
         // Marking the event handled keeps the click from reaching the window's OnMouseDown, which
         // would close the splash.
         e.Handled = true;
      }

      private void OnImageMouseEnter(object sender, MouseEventArgs e)
      {
         // The sender is the Image the handler is attached to. Without an OuterGlowBitmapEffect
         // the glow is left unchanged.
         OuterGlowBitmapEffect glow = (sender as Image).BitmapEffect as OuterGlowBitmapEffect;
         if (glow != null)
            glow.Opacity = 0.5;
      }

      private void OnImageMouseLeave(object sender, MouseEventArgs e)
      {
         OuterGlowBitmapEffect glow = (sender as Image).BitmapEffect as OuterGlowBitmapEffect;
         if (glow != null)
            glow.Opacity = 0.0;
      } 

      //Start animation
      private void StartCredits()
      {
         //animate from actual height of canvas to negative height of textblock
         //with speed of ca. 30pixel/s
         Duration duration = new Duration(TimeSpan.FromSeconds((m_Credits.ActualHeight + m_CreditsText.ActualHeight) / 30));

         //animation from canvas height (starting below visible area) to - hight of textblock (ending above visible area)
         DoubleAnimation rolling = new DoubleAnimation(m_Credits.ActualHeight, -m_CreditsText.ActualHeight, duration);
         // Each pass takes (canvas height + text height) / 30 seconds and repeats forever.
         // Example: (200 + 400) / 30 = 20 s.
         rolling.RepeatBehavior = RepeatBehavior.Forever;
         // This name must match the TranslateTransform in the XAML. Begin resolves it from
         // m_CreditsText.
         Storyboard.SetTargetName(rolling, "rtTTransform");
         Storyboard.SetTargetProperty(rolling, new PropertyPath(TranslateTransform.YProperty));
         m_Storyboard.Children.Add(rolling);

         //start animation
         m_Storyboard.Begin(m_CreditsText);
      }
   }
}
