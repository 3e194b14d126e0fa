/*
 * Checks that SettingsManager passes Apply, Reset and Cancel to every added page. It reports a Has
 * property as true when at least one page offers it, and raises Selected with the page chosen by
 * SelectedIndex.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using WELTETIX.RALRONOR;
using Xunit;

namespace Tests.RALRONOR
{
   public class SettingsManagerTests
   {
      /// <summary>
      /// A page that logs each Apply, Reset and Cancel call; Has sets all three Has properties
      /// together.
      /// </summary>
      class RecordingPage : SettingsBase
      {
         public List<string> Calls = new List<string>();
         public bool Has;
         protected override Control CreatePage() { return null; }
         public override bool HasApply { get { return Has; } }
         public override bool HasReset { get { return Has; } }
         public override bool HasCancel { get { return Has; } }
         public override void Apply() { Calls.Add("Apply"); }
         public override void Reset() { Calls.Add("Reset"); }
         public override void Cancel() { Calls.Add("Cancel"); }
      }

      [Fact]
      public void ApplyResetAndCancelReachEveryPage()
      {
         SettingsManager sm = new SettingsManager(null);
         // Page a offers all three actions and page b offers none.
         RecordingPage a = new RecordingPage { Has = true }, b = new RecordingPage();
         sm.Add(a);
         sm.Add(b);
         Assert.True(sm.HasApply && sm.HasReset && sm.HasCancel);
         sm.Apply();
         sm.Reset();
         sm.Cancel();
         Assert.Equal(new[] { "Apply", "Reset", "Cancel" }, a.Calls);
         // Page b offers nothing, yet it gets the same calls in the same order, so the manager
         // calls every page whatever its Has properties say.
         Assert.Equal(a.Calls, b.Calls);
      }

      [Fact]
      public void NothingToApplyWhenNoPageOffersIt()
      {
         SettingsManager sm = new SettingsManager(null);
         sm.Add(new RecordingPage());
         // With only a page that offers nothing, all three properties are false.
         Assert.False(sm.HasApply || sm.HasReset || sm.HasCancel);
      }

      [Fact]
      public void SelectingAPageRaisesSelected()
      {
         SettingsManager sm = new SettingsManager(null);
         RecordingPage a = new RecordingPage();
         sm.Add(new RecordingPage());
         sm.Add(a);
         object selected = null;
         sm.Selected += (s, item) => selected = item;
         // Index 1 is the second page added, and Selected passes that page as its item.
         sm.SelectedIndex = 1;
         Assert.Same(a, selected);
      }
   }
}
