/*
 * Wraps a delegate, with or without one captured argument, as a queued command tied to a
 * PvrMgrObj. Execute runs the delegate and returns its result, Stop does nothing, and Filter tells
 * the CommandQueue how this command relates to another queued command.
 */
using WELTETIX.QUASL;
using WELTETIX.Misc.Util;

namespace WELTETIX.TV.PvrManager
{
   // some boilerplate code for command execution

   abstract class CmdBase : ICmd
   {
      protected PvrMgrObj m_MgrObj;
      public abstract object Execute();
      public CmdBase(PvrMgrObj mgrObj)
      {
         m_MgrObj = mgrObj;
      }
      public void Stop()
      {
      }
      public virtual CommandQueue.Filter Filter(ICmd other)
      {
         return CommandQueue.Filter.None;
      }

   }
   class Cmd : CmdBase
   {
      public delegate object FnType();

      FnType m_Fn;
      public Cmd(PvrMgrObj mgrObj, FnType fn)
         : base(mgrObj)
      {
         m_Fn = fn;
      }

      public override object Execute()
      {
         return m_Fn();
      }
   }
   class Cmd<T> : CmdBase
   {
      public delegate object FnType(T t);
      FnType m_Fn;
      T m_T;
      CommandQueue.Filter m_FilterVal;
      /// <summary>
      /// Without an explicit filter the value is None, so this command reports None for every other
      /// command.
      /// </summary>
      public Cmd(PvrMgrObj mgrObj, FnType fn, T t)
         : this(mgrObj, fn, t, CommandQueue.Filter.None)
      {
      }

      public Cmd(PvrMgrObj mgrObj, FnType fn, T t, CommandQueue.Filter filter)
         : base(mgrObj)
      {
         m_T = t;
         m_Fn = fn;
         m_FilterVal = filter;
      }

      public override object Execute()
      {
         return m_Fn(m_T);
      }

      /// <summary>
      /// The stored filter applies only when the other command is the same closed generic type,
      /// such as Cmd&lt;int&gt; against Cmd&lt;int&gt; but not Cmd&lt;string&gt; or plain Cmd; for
      /// any other command the base returns None.
      /// </summary>
      public override CommandQueue.Filter Filter(ICmd other)
      {
         return (other is Cmd<T>) ? m_FilterVal : base.Filter(other);
      }
   }
}
