/*
 * Carries the program's lifecycle notifications as one static event: listeners subscribe to Notify
 * and any code raises it through SendNotify.
 */
namespace WELTETIX.Misc.App
{
   public enum EventIDs
   {
      AppLoading,
      AppLoaded,
      AppWillExit
   }

   public delegate void EventPoolHandler(object sender, EventIDs id);

   // The program's lifecycle notifications, sent to whoever listens.
   public static class EventPool
   {
      public static event EventPoolHandler Notify;

      public static void SendNotify(object sender, EventIDs id)
      {
         // Reads the event once, so a listener that unsubscribes between the check and the call
         // cannot leave a null delegate.
         EventPoolHandler h = Notify;
         if (h != null)
            h(sender, id);
      }
   }
}
