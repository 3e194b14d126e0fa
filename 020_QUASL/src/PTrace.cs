using System;
using System.Diagnostics;
using System.Reflection;
using System.Configuration;
using System.Threading;
using System.Xml;
using SR = System.Reflection;

namespace WELTETIX.QUASL {
	/// <summary>
	/// A more sophisticated tracing facility.
	/// Its features are
	/// - easily configurable (.config file)
	/// - multiple levels
	/// - convenient extra functions
	/// </summary>
	public abstract class PTrace {

		/// <summary>
		/// Debug switch
		/// </summary>
		private static TraceSwitch m_Switch = new TraceSwitch("PTrace", "PTrace Switch");


        public static TraceLevel Level
        {
            // The switch is read on every call, so a change here applies to all later writes on
            // all threads. It starts from the "PTrace" switch in the config file and is Off when
            // none is configured.
            get { return m_Switch.Level; }
            set { m_Switch.Level = value; }
        }
		/// <summary>
		/// Signals whether the module name should be traced
		/// </summary>
		public static bool ShowModule { get; set; }

		/// <summary>
		/// Signals whether the time should be traced
		/// </summary>
        public static bool ShowTime { get; set; }

		/// <summary>
		/// Signals whether the trace level should be traced
		/// </summary>
        public static bool ShowLevel { get; set; }

		/// <summary>
		/// Signals whether the caller of the trace method should be traced
		/// </summary>
        public static bool ShowCaller { get; set; }

		/// <summary>
		/// Signals whether the method should be traced
		/// </summary>
        public static bool ShowMethod { get; set; }

		/// <summary>
		/// Signals whether the thread should be traced
		/// </summary>
        public static bool ShowThread { get; set; }

		/// <summary>
		/// Current indent level
		/// </summary>
		private static int m_IndentSize = 0;

		/// <summary>
		/// Padding for the time field
		/// </summary>
		internal static int ShowTimePad = 15;

		/// <summary>
		/// Padding for the level field
		/// </summary>
		internal static int ShowLevelPad = 10;

		/// <summary>
		/// Padding for the module field
		/// </summary>
		internal static int ShowModulePad = 15;

		/// <summary>
		/// Padding for the caller field
		/// </summary>
		internal static int ShowCallerPad = 20;

		/// <summary>
		/// Padding for the method field
		/// </summary>
		internal static int ShowMethodPad = 20;

		/// <summary>
		/// Padding for the thread field
		/// </summary>
		internal static int ShowThreadPad = 20;

		/// <summary>
		/// static constructor
		/// </summary>
		static PTrace()
		{
			// Defaults are set before the config is read, so an option missing from the section
			// keeps its default. Any failure is caught, such as a section from another handler or
			// a value bool.Parse rejects. Options read before the failure keep their configured
			// values and the rest keep their defaults.
			try
			{
				// Defaults

				ShowTime = true;
				ShowLevel = true;
				ShowModule = false;
				ShowCaller = false;
				ShowMethod = true;
				ShowThread = false;

				// The cast needs the section registered with PTraceSectionHandler; any other
				// handler type throws InvalidCastException, which is caught below. A missing
				// section gives null and leaves the defaults.
				PTraceSection section = (PTraceSection)ConfigurationManager.GetSection("WELTETIX.QUASL.PTrace");

				if (section != null)
				{
					ShowTime   = __GetOption(section, "ShowTime", ShowTime);
					ShowLevel  = __GetOption(section, "ShowLevel", ShowLevel);
					ShowModule = __GetOption(section, "ShowModule", ShowModule);
					ShowCaller = __GetOption(section, "ShowCaller", ShowCaller);
					ShowMethod = __GetOption(section, "ShowMethod", ShowMethod);
					ShowThread = __GetOption(section, "ShowThread", ShowThread);
				}
			}
			catch (Exception e)
			{
				Trace.WriteLine("PTrace: Could not access config file!");
				Trace.WriteLine(e.ToString());
			}
		}

		/// <summary>
		/// Get an option
		/// </summary>
		/// <param name="section">Section</param>
		/// <param name="name">Section name</param>
		/// <param name="def">Default value</param>
		/// <returns></returns>
		private static bool __GetOption(PTraceSection section, string name, bool def)
		{
			// Reads the attribute from the first child element named PTrace, e.g. <PTrace
			// ShowThread="true" />. bool.Parse accepts only true or false, in any case; anything
			// else throws.
			string val = section.GetValue("PTrace", name);

			if (val != null)
				return bool.Parse(val);
			else
				return def;			
		}

		/// <summary>
		/// Write error message.
		/// </summary>
		/// <param name="e">Exception</param>
		[Conditional("TRACE")]
		public static void DERR(Exception e)
		{
			DERR(null, e);
		}

		/// <summary>
		/// Write error message.
		/// </summary>
		/// <param name="module">Module</param>
		/// <param name="e">Exception</param>
		[Conditional("TRACE")]
		public static void DERR(PTraceModule module, Exception e)
		{
			DERR(module, e.Message);
			// The message and the stack trace go out as two separate lines. An exception that was
			// never thrown has a null StackTrace, so the second line then carries only the prefix
			// columns.
			DERR(module, e.StackTrace);
		}

		/// <summary>
		/// Write error message.
		/// </summary>
		/// <param name="message">Message</param>
		[Conditional("TRACE")]
		public static void DERR(string message)
        {
            // The null literal binds to DERR(PTraceModule, string), not to the format overload, so
            // the message is written as is and braces in it need no escaping.
            DERR(null, message);
        }

		/// <summary>
		/// Write error message.
		/// </summary>
		/// <param name="format">Message</param>
		/// <param name="args">Format arguments</param>
		[Conditional("TRACE")]
		public static void DERR(string format, params object[] args)
		{
			DERR(null, string.Format(format, args));
		}

		/// <summary>
		/// Write error message.
		/// </summary>
		/// <param name="module">Module</param>
		/// <param name="format">Message</param>
		/// <param name="args">Format arguments</param>
		[Conditional("TRACE")]
		public static void DERR(PTraceModule module, string format, params object[] args)
		{
			DERR(module, string.Format(format, args));
		}

		/// <summary>
		/// Write error message.
		/// </summary>
		/// <param name="msg">Message</param>
		[Conditional("TRACE")]
		public static void DERR(PTraceModule module, string message)
		{
			if (m_Switch.Level >= TraceLevel.Error)
			{
				__WriteLine(module, message, TraceLevel.Error);
			}
		}

		/// <summary>
		/// Write warning message.
		/// </summary>
		/// <param name="message">Message</param>
		[Conditional("TRACE")]
		public static void DW(string message)
        {
            DW(null, message);
		}

		/// <summary>
		/// Write warning message.
		/// </summary>
		/// <param name="format">Message</param>
		/// <param name="args">Format arguments</param>
		[Conditional("TRACE")]
		public static void DW(string format, params object[] args)
		{
			DW(null, string.Format(format, args));
		}

		/// <summary>
		/// Write warning message.
		/// </summary>
		/// <param name="module">Module</param>
		/// <param name="format">Message</param>
		/// <param name="args">Format arguments</param>
		[Conditional("TRACE")]
		public static void DW(PTraceModule module, string format, params object[] args)
		{
			DW(module, string.Format(format, args));
		}

		/// <summary>
		/// Write warning message.
		/// </summary>
		/// <param name="message">Message</param>
		[Conditional("TRACE")]
		public static void DW(PTraceModule module, string message)
        {
			if (m_Switch.Level >= TraceLevel.Warning)
			{
				__WriteLine(module, message, TraceLevel.Warning);
			}
		}

		/// <summary>
		/// Write information message.
		/// </summary>
		/// <param name="message">Message</param>
		[Conditional("TRACE")]
		public static void D1(string message)
        {
            D1(null, message);
        }

		/// <summary>
		/// Write information message.
		/// </summary>
		/// <param name="format">Message</param>
		/// <param name="args">Format arguments</param>
		[Conditional("TRACE")]
		public static void D1(string format, params object[] args)
		{
			D1(null, string.Format(format, args));
		}

		/// <summary>
		/// Write information message.
		/// </summary>
		/// <param name="module">Module</param>
		/// <param name="format">Message</param>
		/// <param name="args">Format arguments</param>
		[Conditional("TRACE")]
		public static void D1(PTraceModule module, string format, params object[] args)
		{
			D1(module, string.Format(format, args));
		}

		/// <summary>
		/// Write information message.
		/// </summary>
		/// <param name="module">Module</param>
		/// <param name="message">Message</param>
		[Conditional("TRACE")]
		public static void D1(PTraceModule module, string message)
        {
            if (m_Switch.Level >= TraceLevel.Info)
			{
				__WriteLine(module, message, TraceLevel.Info);
			}
		}

		/// <summary>
		/// Write verbose message.
		/// </summary>
		/// <param name="message">Message</param>
		[Conditional("TRACE")]
		public static void D2(string message)
        {
            D2(null, message);
		}

		/// <summary>
		/// Write verbose message.
		/// </summary>
		/// <param name="format">Message</param>
		/// <param name="args">Format arguments</param>
		[Conditional("TRACE")]
		public static void D2(string format, params object[] args)
		{
			D2(null, string.Format(format, args));
		}

		/// <summary>
		/// Write verbose message.
		/// </summary>
		/// <param name="module">Module</param>
		/// <param name="format">Message</param>
		/// <param name="args">Format arguments</param>
		[Conditional("TRACE")]
		public static void D2(PTraceModule module, string format, params object[] args)
		{
			D2(module, string.Format(format, args));
		}

		/// <summary>
		/// Write verbose message.
		/// </summary>
		/// <param name="module">Module</param>
		/// <param name="message">Message</param>
		[Conditional("TRACE")]
		public static void D2(PTraceModule module, string message)
        {
			if (m_Switch.Level >= TraceLevel.Verbose)
			{
				__WriteLine(module, message, TraceLevel.Verbose);
			}
		}

		/// <summary>
		/// Write message.
		/// </summary>
		/// <param name="message">Message</param>
		/// <param name="level">Trace level</param>
		[Conditional("TRACE")]
		public static void WriteLine(string message, TraceLevel level)
		{
			// Off is the lowest level, so the first test always passes for an Off message; the
			// second test keeps it out while the switch itself is Off.
			if (m_Switch.Level >= level && m_Switch.Level > TraceLevel.Off)
			{
				__WriteLine(null, message, level);
			}
		}

		/// <summary>
		/// Write message.
		/// </summary>
		/// <param name="module">Module</param>
		/// <param name="message">Message</param>
		/// <param name="level">Level</param>
		[Conditional("TRACE")]
		public static void WriteLine(PTraceModule module, string message, TraceLevel level)
		{
			if (m_Switch.Level >= level && m_Switch.Level > TraceLevel.Off)
			{
				__WriteLine(module, message, level);
			}
		}

		/// <summary>
		/// Write message.
		/// </summary>
		/// <param name="message">Message</param>
		[Conditional("TRACE")]
		public static void WriteLine(string message)
		{
			if (m_Switch.Level > TraceLevel.Off)
			{
				// Off here means "no level": the level column stays blank and the module filter is
				// skipped.
				__WriteLine(null, message, TraceLevel.Off);
			}
		}

		/// <summary>
		/// Write message.
		/// </summary>
		/// <param name="message">Message</param>
		[Conditional("TRACE")]
		public static void WriteLine(PTraceModule module, string message)
        {
			if (m_Switch.Level > TraceLevel.Off)
			{
				__WriteLine(module, message, TraceLevel.Off);
			}
		}

		/// <summary>
		/// Write message.
		/// </summary>
		/// <param name="format">Format string</param>
		/// <param name="args">Arguments</param>
		[Conditional("TRACE")]
		public static void WriteLine(string format, params object[] args)
        {
            // This overload and its module variant below do not consult the switch, so they write
            // whenever TRACE is defined, even with the switch Off.
            __WriteLine(null, string.Format(format, args), TraceLevel.Off);
        }

        /// <summary>
        /// Write message.
        /// </summary>
        /// <param name="format">Format string</param>
		/// <param name="args">Arguments</param>
		[Conditional("TRACE")]
        public static void WriteLine(PTraceModule module, string format, params object[] args)
        {
            __WriteLine(module, string.Format(format, args), TraceLevel.Off);
        }

		/// <summary>
		/// Write message directly using .Net facilities.
		/// Not recommended for the regular user!
		/// </summary>
		/// <param name="format">Format string</param>
		/// <param name="args">Arguments</param>
		[Conditional("TRACE")]
		public static void WriteLineDirect(string format, params object[] args)
		{
			// Bypasses the switch, the module filter, the columns and the indent.
			Trace.WriteLine(string.Format(format, args));
		}

        /// <summary>
        /// Write message directly using .Net facilities.
        /// Not recommended for the regular user!
        /// </summary>
        /// <param name="format">Format string</param>
		/// <param name="args">Arguments</param>
		[Conditional("TRACE")]
        public static void WriteLineDirect(PTraceModule module, string format, params object[] args)
        {
            // module must not be null. Its name becomes the Trace category, which listeners print
            // in front of the message.
            Trace.WriteLine(string.Format(format, args), module.Name);
        }

		/// <summary>
		/// Flush trace buffer.
		/// </summary>
		[Conditional("TRACE")]
		public static void Flush()
		{
			Trace.Flush();
		}

		/// <summary>
		/// Change indent level
		/// </summary>
		[Conditional("TRACE")]
		public static void Indent()
		{
			// Each call adds Trace.IndentSize spaces, 4 by default.
			m_IndentSize += Trace.IndentSize;
		}

		/// <summary>
		/// Change indent level
		/// </summary>
		[Conditional("TRACE")]
		public static void Unindent()
		{
			// An unmatched Unindent is ignored rather than making the indent negative, which
			// PadRight would reject.
			if (m_IndentSize >= Trace.IndentSize)
			{
				m_IndentSize -= Trace.IndentSize;
			}
		}
		
		/// <summary>
		/// Dump assemblies.
		/// </summary>
		[Conditional("TRACE")]
		public static void DumpAssemblies()
		{
			WriteLine(String.Format("Assemblies loaded into application domain {0}", AppDomain.CurrentDomain.FriendlyName));

			Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (Assembly a in assemblies)
			{
				WriteLine("+ " + a.FullName);
			}
		}

		/// <summary>
		/// Dump call stack.
		/// </summary>
		[Conditional("TRACE")]
		public static void DumpCallStack()
		{
			WriteLine("Call stack");
			StackTrace t = new StackTrace();
			// Starts at 1 to leave out DumpCallStack's own frame.
			for (int i = 1; i < t.FrameCount; i++)
			{
				StackFrame f = t.GetFrame(i);
				WriteLine("+ " + f.GetMethod());
			}
		}

		/// <summary>
		/// Write message.
		/// </summary>
		/// <param name="module">Module</param>
		/// <param name="message">Message</param>
		/// <param name="level">Level</param>
		[Conditional("TRACE")]
		private static void __WriteLine(PTraceModule module, string message, TraceLevel level)
		{
			// Only leveled writes are filtered by the module. The unleveled WriteLine overloads
			// pass Off and so bypass the module's registry levels. The caller has already checked
			// the switch.
			if (module != null && level != TraceLevel.Off)
			{
				if (!module.Check(level))
					return;
			}

			string str = string.Empty;

			// Time

			if (ShowTime)
			{
				DateTime dt = DateTime.Now;
				// Milliseconds are zero-padded to three digits, so 7 ms reads "14:05:09.007".
				// ToLongTimeString follows the current culture, so the width of this field varies.
				string time = string.Format("{0}.{1}", dt.ToLongTimeString(), dt.Millisecond.ToString("D").PadLeft(3, '0'));
				
				str += time.PadRight(ShowTimePad);
			}

			// Level

			if (ShowLevel)
			{
				str += __GetLevelString(level).PadRight(ShowLevelPad);
			}

			// Module

			if (ShowModule)
			{
                // Write module name
                string sModule = String.Empty;
                if (module != null)
                {
                    sModule = String.Format("[{0}]", module.Name);
                }
                str += __PadString(sModule, ShowModulePad);
            }

			// Caller stuff

			if (ShowCaller || ShowMethod)
			{
				string myns = typeof(PTrace).Namespace;

				StackTrace st = new StackTrace();
				// Frames are walked from the innermost outward, and every method declared in this
				// namespace is skipped. So PWatch, PTraceBlock and the overloads above are never
				// reported; the first frame outside the namespace is. If every frame is inside it,
				// both columns are left out and the message moves left.
				for (int i = 0; i < st.FrameCount; i++)
				{
					StackFrame f = st.GetFrame(i);

					Type declaringType = f.GetMethod().DeclaringType;
					
					if (declaringType.Namespace != myns)
					{
						if (ShowCaller)
						{
							str += __PadString(declaringType.Name, ShowCallerPad);
						}

						if (ShowMethod)
						{
							str += __PadString(f.GetMethod().Name, ShowMethodPad);
						}

						break;
					}					
				}
			}


			// Show thread name
			if (ShowThread)
			{
				string sThread = string.Empty;

				if (Thread.CurrentThread != null)
				{
					// The managed thread id is printed in hex, right-aligned in four characters:
					// id 26 gives "[  1A] " followed by the thread name, which is empty for an
					// unnamed thread.
					sThread = String.Format("[{0,4}] {1}", 
						Thread.CurrentThread.ManagedThreadId.ToString("X").ToUpper(),
						Thread.CurrentThread.Name);
				}

				str += __PadString(sThread, ShowThreadPad);
			}


			// Message

			string prefix = string.Empty;
			// Pads an empty string out to m_IndentSize spaces so the message starts after the
			// current indent. This indent is separate from Trace.IndentLevel, which listeners
			// apply on their own.
			str += prefix.PadRight(m_IndentSize, ' ');

			// Message
			str += message;
		
			// Write to trace
			Trace.WriteLine(str);
		}

		/// <summary>
		/// Left pad string with fixed length
		/// </summary>
		/// <param name="str">String</param>
		/// <param name="len">String padding</param>
		private static string __PadString(string str, int len)
		{
			// A string at or above the width is cut to len - 3 characters plus "...", so the
			// result is always exactly len wide. With len 20, a 25-character name becomes its
			// first 17 characters and "...". len must be at least 3, or Substring throws.
			if (str.Length >= len)
				str = str.Substring(0, len - 3) + "...";

			return str.PadRight(len);
		}

		/// <summary>
		/// Get level string
		/// </summary>
		/// <param name="level">Level</param>
		private static string __GetLevelString(TraceLevel level)
		{
			// Off gives an empty label, which leaves the level column blank. Error is upper-cased
			// to stand out; the other levels print their enum names.
			if (level == TraceLevel.Off)
				return "";

			if (level == TraceLevel.Error)
				return level.ToString().ToUpper();

			return level.ToString();
		}
	}

	/// <summary>
	/// Performance stopwatch
	/// </summary>
	public sealed class PWatch : IDisposable
	{
		/// <summary>
		/// Debug switch
		/// </summary>
		private TraceSwitch m_Switch = new TraceSwitch("PWatch", "PWatch Switch");
		
		/// <summary>
		/// Name
		/// </summary>
		private string m_Name;


		/// <summary>
		/// Start time
		/// </summary>
		private DateTime m_Time = DateTime.Now;

		/// <summary>
		/// Last time
		/// </summary>
		private DateTime m_Last = DateTime.Now;

		/// <summary>
		/// Convenience constructor.
		/// Trace level info.
		/// </summary>
		/// <param name="message">Message</param>
		public PWatch(string message) : this(TraceLevel.Info, message)
		{ }

		/// <summary>
		/// Convenience constructor..
		/// </summary>
		/// <param name="format">Format string</param>
		/// <param name="args">Arguments</param>
		public PWatch(string format, params object[] args) : this(TraceLevel.Info, format, args)
		{ }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="level">Trace level</param>
        /// <param name="format">Format string</param>
        /// <param name="args">Arguments</param>
        public PWatch(TraceLevel level, string format, params object[] args) 
		{
			// Store name

			m_Name = string.Format(format, args);

			// Store trace level

			this.Level = level;

			// Write initial message

			WriteLine(null, WriteLineMode.Init);
		}

		/// <summary>
		/// Trace level
		/// </summary>
		public TraceLevel Level
		{
			// Each PWatch has its own switch, and the constructor overwrites whatever level the
			// config gave it. Lines go out through PTrace.WriteLine, so the PTrace switch must
			// also reach this level.
			get { return m_Switch.Level;  }
			set { m_Switch.Level = value; }
		}

		/// <summary>
		/// Last TimeSpan
		/// </summary>
		public TimeSpan LastWriteLine
		{
			get { return DateTime.Now - m_Last; }
		}
    
		/// <summary>
		/// Dispose
		/// </summary>
		public void Dispose()
		{		
			// The private WriteLine is Conditional, so without TRACE neither this exit line nor
			// the constructor's start line is emitted. A second Dispose writes a second exit line.
			WriteLine(null, WriteLineMode.Exit);
		}

		/// <summary>
		/// Write message
		/// </summary>
		[Conditional("TRACE")]
		public void WriteLine()
		{
			WriteLine(null);
		}

		/// <summary>
		/// Write message
		/// </summary>
		/// <param name="format">Message format</param>
		/// <param name="args">Format arguments</param>
		[Conditional("TRACE")]
		public void WriteLine(string format, params object[] args)
		{
			WriteLine(string.Format(format, args));
		}

		/// <summary>
		/// Write message
		/// </summary>
		/// <param name="message">Message</param>
		[Conditional("TRACE")]
        public void WriteLine(string message)
        {
			WriteLine(message, WriteLineMode.Normal);
		}

		/// <summary>
		/// Write message
		/// </summary>
		/// <param name="message">Message</param>
        /// <param name="mode">Mode</param>
		[Conditional("TRACE")]
		private void WriteLine(string message, WriteLineMode mode)
        {
			string sMessage = String.Empty;

			if (message != null && message != String.Empty)
			{
				sMessage = String.Format(" ({0})", message);
			}

			string str = String.Format("[{0}{1}]", m_Name, sMessage);
			DateTime dt = DateTime.Now;

			switch (mode)
			{
				case WriteLineMode.Normal:
				{
					// Normal lines show the time since the previous line and since construction,
					// e.g. "[load (step)] 00:00:00.250 / 00:00:01.500". Init adds no times; Exit
					// shows only the total.
					str += String.Format(" {0} / {1}", ToString(dt - m_Last), ToString(dt - m_Time));
					break;
				}
				case WriteLineMode.Exit:
				{
					str += String.Format(" {0}", ToString(dt - m_Time));
					break;
				}
			}

			// Every mode, Init included, restarts the interval used by the next Normal line and by
			// LastWriteLine.
			m_Last = dt;
			PTrace.WriteLine(str, m_Switch.Level);

		}

		/// <summary>
		/// TimeSpan to string
		/// </summary>
		/// <param name="dt">Time difference</param>
		/// <returns>String</returns>
		private string ToString(TimeSpan dt)
		{
			// Each part is zero-padded, so 1.5 s prints as "00:00:01.500".
			return string.Format("{0}:{1}:{2}.{3}",
				dt.Hours.ToString("D").PadLeft(2,'0'),
				dt.Minutes.ToString("D").PadLeft(2,'0'),
				dt.Seconds.ToString("D").PadLeft(2,'0'),
				dt.Milliseconds.ToString("D").PadLeft(3,'0'));
		}

		private enum WriteLineMode
		{
			Init,
			Normal,
			Exit,
		}
	}

    /// <summary>
    /// PTrace 4.0 module implementation
    /// </summary>
    public class PTraceModule
    {
        /// <summary>
        /// Trace module name
        /// </summary>
        private string m_Name;

        /// <summary>
        /// Information level
        /// </summary>
        private int m_InfoLevel = 1;

        /// <summary>
        /// Warning level
        /// </summary>
        private int m_WarnLevel = 2;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name"></param>
        public PTraceModule(string name)
        {
            m_Name = name;
            // Refresh is Conditional, so without TRACE this call is dropped and the levels stay at
            // 1 and 2.
            Refresh();
        }

        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            get { return m_Name; }
        }

        /// <summary>
        /// Check if module / level should be traced.
        /// </summary>
        /// <param name="level">Level</param>
        /// <returns>Return true if yes, otherwise false</returns>
        public bool Check(TraceLevel level)
        {
            // Error always passes. Warning needs WarnLevel above 0, Info needs InfoLevel above 0,
            // and Verbose needs InfoLevel above 1. With the defaults (InfoLevel 1, WarnLevel 2),
            // verbose lines are dropped until the registry raises InfoLevel.
            switch (level)
            {
                case TraceLevel.Off:   return false;
                case TraceLevel.Error: return true;

                case TraceLevel.Warning: return m_WarnLevel > 0;
                case TraceLevel.Info:    return m_InfoLevel > 0;
                case TraceLevel.Verbose: return m_InfoLevel > 1;

                default: return false;
            }
        }

        /// <summary>
        /// Refresh debug filter from registry
        /// </summary>
        [Conditional("TRACE")]
        public void Refresh()
        {
			try
			{
				const string BASE_KEY = "SOFTWARE\\Debug\\";

				Microsoft.Win32.RegistryKey key;

				// Open key
				{
					// The module name is appended to the key path, so a name containing
					// backslashes addresses nested keys.
					key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(BASE_KEY + m_Name);

					// Key has not been found (create it)
					if (key == null)
					{
						// Creating a key under LocalMachine normally needs administrative rights.
						// If it throws, the catch leaves both levels at their defaults.
						key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(BASE_KEY + m_Name);

						if (key != null)
						{
							// Set default value

							StackFrame f = new StackFrame(2, false);
							// When Refresh runs from the constructor, frame 2 is the code that
							// built the PTraceModule, so its module file name becomes the default
							// value. Called directly, frame 2 is the caller's caller.
							key.SetValue(null,        f.GetMethod().Module.Name, Microsoft.Win32.RegistryValueKind.String);
							key.SetValue("Mask",      255,                       Microsoft.Win32.RegistryValueKind.DWord);
							key.SetValue("WarnLevel", m_WarnLevel,               Microsoft.Win32.RegistryValueKind.DWord);
							key.SetValue("InfoLevel", m_InfoLevel,               Microsoft.Win32.RegistryValueKind.DWord);
							key.SetValue("BegEnd",    0,                         Microsoft.Win32.RegistryValueKind.DWord);
							key.SetValue("IntLevel",  0,                         Microsoft.Win32.RegistryValueKind.DWord);
							key.SetValue("LogToFile", "Dbg",                     Microsoft.Win32.RegistryValueKind.String);
						}
					}
				}

				if (key != null)
				{
					// The values must be DWORDs, since any other kind fails the int cast and is
					// caught. Each level is ANDed with Mask: WarnLevel 0x102 with the default mask
					// 0xFF gives 2, and Mask 0 turns warnings and info off.
					int mask = (int)key.GetValue("Mask", 0xFF);
					m_WarnLevel = (int)key.GetValue("WarnLevel", m_WarnLevel) & mask;
					m_InfoLevel = (int)key.GetValue("InfoLevel", m_InfoLevel) & mask;
				}
			}
			catch (Exception)
			{
                // Register not existing?
			}
		}

		/// <summary>
		/// To string
		/// </summary>
		/// <returns></returns>
		public override string ToString() { return m_Name; }
    }
    
    /// <summary>
    /// Configuration section.
    /// </summary>
    public class PTraceSection
    {
        /// <summary>
        /// Section.
        /// </summary>
        private XmlNode m_Section;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="section">Section node</param>
        public PTraceSection(XmlNode section)
        {
            m_Section = section;
        }

		/// <summary>
		/// Get config value
		/// </summary>
		/// <param name="name">Section name</param>
		/// <param name="key">Key name</param>
		/// <returns>Returns value</returns>
        public string GetValue(string name, string key)
        {
			// No children gives null, which __GetOption treats as "keep the default".
			if (m_Section.HasChildNodes == false)
				return null;

			XmlNodeList nodes = m_Section.ChildNodes;

			foreach (XmlNode node in nodes)
			{
				// Only the first child with this name is searched. If it lacks the key, later
				// elements of the same name are not consulted.
				if (node.Name == name)
				{
					XmlNode attribute = node.Attributes.GetNamedItem(key);

					if (attribute == null)
						return null;

					return attribute.Value;
				}
			}

			return null;
        }
    }
    
    /// <summary>
    /// Configuration section handler.
    /// </summary>
    public class PTraceSectionHandler : IConfigurationSectionHandler
    {
        /// <summary>
        /// The raw node is wrapped as is. parent is ignored, so an inner config's section replaces
        /// an outer one rather than merging with it.
        /// </summary>
        public virtual object Create(object parent, object configContext, XmlNode section)
        {
            return new PTraceSection(section);
        }

    }

    /// <summary>
    /// Thread tracing auto
    /// </summary>
    public class PTraceIndent : IDisposable
    {
        /// <summary>
        /// Indent
        /// </summary>
        public PTraceIndent()
        {
			// This changes only PTrace's own indent, which all threads share.
			PTrace.Indent();
		}

		/// <summary>
		/// Dispose
		/// </summary>
		public void Dispose()
		{
			PTrace.Unindent();
		}
    }
    
    /// <summary>
    /// Tracing block
    /// </summary>
    public sealed class PTraceBlock : IDisposable
    {
        /// <summary>
        /// Message.
        /// </summary>
        private string m_Message;

        /// <summary>
        /// Level.
        /// </summary>
        private TraceLevel m_Level;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="level">Trace level</param>
        public PTraceBlock(string message, TraceLevel level)
        {
            m_Message = message;
            m_Level = level;

            PTrace.WriteLine("vvv " + m_Message, m_Level);
            // The indent comes after the opening line so that only the block's contents are
            // shifted.
            PTrace.Indent();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Unindenting before the closing line puts "^^^" in the same column as its "vvv".
            PTrace.Unindent();
            PTrace.WriteLine("^^^ " + m_Message, m_Level);
        }
    }
    
    public class PTraceExceptionWatcher
    {
        private bool m_MsgBox;

        /// <summary>
        /// Contructor
        /// </summary>
        public PTraceExceptionWatcher() : this(false) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="showMessageBox">Show MessageBox</param>
        public PTraceExceptionWatcher(bool showMessageBox)
        {
            m_MsgBox = showMessageBox;

            // Client callback

            AppDomain domain = AppDomain.CurrentDomain;

            // The handlers are never removed. Each instance stays reachable from the AppDomain,
            // and a second instance logs every event twice.
            domain.AssemblyResolve    += new ResolveEventHandler(OnAssemblyResolve);
            domain.ResourceResolve    += new ResolveEventHandler(OnResourceResolve);
            domain.TypeResolve        += new ResolveEventHandler(OnTypeResolve);
            domain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
        }

        /// <summary>
        /// Try to resolve assemblies.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="args">Arguments</param>
        /// <returns></returns>
        private System.Reflection.Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            DERR("Failed to load assembly {0}!", args.Name);
            // Returning null leaves the resolution failed; the handler only logs it.
            return null;
        }

        /// <summary>
        /// Try to resolve resources.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="args">Arguments</param>
        /// <returns></returns>
        private System.Reflection.Assembly OnResourceResolve(object sender, ResolveEventArgs args)
        {
            DERR("Failed to load resource {0}!", args.Name);
            return null;
        }

        /// <summary>
        /// Try to resolve type.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="args">Arguments</param>
        /// <returns></returns>
        private Assembly OnTypeResolve(object sender, ResolveEventArgs args)
        {
            DERR("Failed to load type {0}!", args.Name);
            return null;
        }

        /// <summary>
        /// Unhandled exception.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Arguments</param>
        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Logging here does not stop the process from terminating.
            DERR("Unhandled exception: {0}!", e.ExceptionObject.ToString());
        }

        /// <summary>
        /// Log error message.
        /// </summary>
        /// <param name="format">Message</param>
        /// <param name="args">Arguments</param>
        private void DERR(string format, params object[] args)
        {
            string str = string.Format(format, args);

            PTrace.DERR(str);

            // This DERR is not Conditional. Without TRACE the PTrace.DERR call above is removed,
            // but the message box still appears. MessageBox.Show blocks the raising thread until
            // it is closed.
            if (m_MsgBox)
            {
                System.Windows.Forms.MessageBox.Show(str, AppDomain.CurrentDomain.FriendlyName);
            }
        }
    }
    
    /// <summary>
    /// PTrace MIRODBG.DLL listener
    /// </summary>
    public class mirodbgListener : TraceListener
    {

        #region DLL import

        /// <summary>
        /// Inbbot=1,Beg=0,End=1,Inf=2,Wrn=3,Err=4,Int=5
        /// </summary>
        const uint CodeBEG = 0x00000000;
        const uint CodeEND = 0x00000001;
        const uint CodeINF = 0x00000002;
        const uint CodeWRN = 0x00000003;
        const uint CodeERR = 0x00000004;
        const uint CodeINT = 0x00000005;

        // Levels 1,2,3,4,5 equal to verbose <--> critical
        const uint Level1 = 0x00000010;
        const uint Level2 = 0x00000020;
        const uint Level3 = 0x00000030;
        const uint Level4 = 0x00000040;
        const uint Level5 = 0x00000050;

        /// <summary>
        /// Retrieve trace level from registry
        /// </summary>
        [System.Runtime.InteropServices.DllImport("mirodbg.dll")]
        extern static private bool DBG__SetCheck(string module, uint code);

        /// <summary>
        /// This function writes data into a circular buffer.  The circular
        /// buffer can be dumped to disk by a separate thread if the eventual buffer
        /// (at the time of call) is the same as 'Filter' in the registry entry.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("mirodbg.dll")]
        extern static private void dprintf(string format, params object[] args);

        /// <summary>
        /// Debug print function for use in DLL notification routines.  Since these
        /// are called in a separate thread, stack depth is not maintained.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("mirodbg.dll")]
	    extern static private void ddprintf(string format, string args);

        #endregion // DLL imports


        /// <summary>
        /// Trace module name
        /// </summary>
        private string m_Module;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="module">Module name</param>
        public mirodbgListener(string module)
        {
            m_Module = module;
        }

        /// <summary>
        /// Module name
        /// </summary>
        public string Module
        {
            get { return m_Module; }
            set { m_Module = value; }
        }

        /// <summary>
        /// Write out the message
        /// </summary>
        /// <param name="message">Message</param>
        public override void Write(string message)
        {
            uint code = CodeINF;

            // The match is case-insensitive over the whole line. PTrace's "Warning" and "ERROR"
            // level labels, or those words anywhere in the text, choose the code.
            if (message.ToLower().Contains("warning"))
                code = CodeWRN;

            // This runs after the warning test, so a line containing both words is sent as an
            // error.
            if (message.ToLower().Contains("error"))
                code = CodeERR;

            // The level bits are ORed into the code, so a warning goes out as 0x13. Nothing is
            // written when DBG__SetCheck returns false.
            bool bInit = DBG__SetCheck(m_Module, code | Level1);
		    // Percent signs are doubled because the text is passed to dprintf as its format
		    // string.
		    if(bInit)
                dprintf(message.Replace("%", "%%"));
        }

        /// <summary>
        /// Write out a message + newline.
        /// </summary>
        /// <param name="message">Message</param>
        public override void WriteLine(string message)
        {
            // No newline is added, so Write and WriteLine send the same text.
            Write(message);
        }
    }
}
