/*
 * Generic void delegates taking zero to three typed arguments.
 */
namespace WELTETIX.Misc.Util
{
    public delegate void EventHandlerT();
    public delegate void EventHandlerT<T>(T t);
    public delegate void EventHandlerT<T1, T2>(T1 t1, T2 t2);
    public delegate void EventHandlerT<T1, T2, T3>(T1 t1, T2 t2, T3 t3);
}
