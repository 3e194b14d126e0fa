using System;
using System.Collections.Generic;

namespace WELTETIX.Misc.Util
{
    /// <summary>Process-wide registry of the components the application hands to its parts, one instance per interface type.</summary>
    public static class PublicInterface
    {
        private static readonly Dictionary<Type, object> s_Items = new Dictionary<Type, object>();

        public static void Register<T>(T instance)
        {
            lock (s_Items) s_Items[typeof(T)] = instance;
        }

        public static void Unregister<T>()
        {
            lock (s_Items) s_Items.Remove(typeof(T));
        }

        /// <returns>The registered instance, or null when none is registered.</returns>
        public static T Get<T>()
        {
            object o;
            lock (s_Items) return s_Items.TryGetValue(typeof(T), out o) ? (T)o : default(T);
        }
    }
}
