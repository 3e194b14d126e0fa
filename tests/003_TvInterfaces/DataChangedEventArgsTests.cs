/*
 * Checks that DataChangedEventArgs turns callers' action names into the ones listeners test for,
 * and that it enforces its argument rules.
 */
using System;
using WELTETIX.TV.Events;
using Xunit;

namespace Tests.TvInterfaces
{
    public class DataChangedEventArgsTests
    {
        [Fact]
        public void CallersNamesForAnActionMeetTheConstructorsRules()
        {
            // the configuration manager raises Delete, the task manager Added/Changed; listeners test Remove, ItemAdded, Update
            var deleted = new DataChangedEventArgs(DataChangedAction.Delete, 7);
            // The single item given with Delete goes into OldItems as a one-element array, and
            // NewItems stays null.
            Assert.Equal(DataChangedAction.Remove, deleted.Action);
            Assert.Equal(new object[] { 7 }, deleted.OldItems);
            Assert.Null(deleted.NewItems);
            Assert.Equal(DataChangedAction.ItemAdded, new DataChangedEventArgs(DataChangedAction.Added, "task").Action);
            Assert.Equal(new object[] { "t" }, new DataChangedEventArgs(DataChangedAction.Changed, "t").NewItems);
            // Clear, which takes no item, becomes ListModified.
            Assert.Equal(DataChangedAction.ListModified, new DataChangedEventArgs(DataChangedAction.Clear).Action);

            Assert.Throws<ArgumentException>(() => new DataChangedEventArgs(DataChangedAction.Batch, "x"));
            Assert.Throws<ArgumentException>(() => new DataChangedEventArgs(DataChangedAction.Reset, "x"));
            // The cast to object selects the single-item constructor, which rejects a null item
            // for Update.
            Assert.Throws<ArgumentNullException>(() => new DataChangedEventArgs(DataChangedAction.Update, (object)null));
        }
    }
}
