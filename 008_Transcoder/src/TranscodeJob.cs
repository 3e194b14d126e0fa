using System;
using System.Runtime.InteropServices;

namespace WELTETIX.Transcode
{
	/// <summary>
	/// Contains the types of possible jobs.
	/// </summary>
	public class TranscodeJobType
	{
		// Job types
		public static string Transcode = "Transcode";
	}

	/// <summary>
	/// Contains the names of the Job parameter fields.
	/// </summary>
	public class TranscodeJobParams
	{
		// job params:
		public static string MediaType            = "MediaType";
		// jobtype transcode:
		public static string SourcePath           = "SourcePath";
		public static string SourceRectangle      = "SourceRectangle";
		public static string DestinationPath      = "DestinationPath";
		public static string DestinationRectangle = "DestinationRectangle";
		public static string CompressionProfile   = "CompressionProfile";
		public static string Title                = "Title";            /* for DVD */
	}

	/// <summary>
	/// Represents a TCJob, an entry for the Transcode Job stack.
	/// </summary>
	[Serializable]
	public class TranscodeJob : ITranscodeJob, ICloneable
	{
		#region Variables
		private Guid m_ID;			// the guid of the TC Job (auto set on server)
		private Guid m_ClientID;	// the guid of the client who created the ranscode job
		private string m_DisplayText;	// for displaying in the jobstack
		private string m_Type;		// type of the TC Job (constants in TranscodeJobType
		/// <summary>
		/// Initialized here so every new job owns its own dictionary; the copy constructor replaces
		/// it with a clone of the source's.
		/// </summary>
		private WELTETIX.Misc.Util.IParamDictionary m_Parameters = new TranscodeJobParameters();

		private ErrorCode m_Result;
		private int m_InternalResult;

		private bool m_bRememberJob;
		private TimeSpan m_TimeNeeded;
		#endregion

		#region Constructor /Clone
		public TranscodeJob()
		{
			// ID has no setter, so this and the copy constructor are the only places it is
			// assigned.
			this.m_ID = Guid.NewGuid();
		}

		/// <summary>
		/// A copy keeps the source's ID, so it stands for the same job rather than a new one.
		/// </summary>
		public TranscodeJob(ITranscodeJob Job)
		{
			this.m_ID       = Job.ID;
			this.m_ClientID = Job.ClientID;
			this.m_DisplayText = Job.DisplayText;
			this.m_Type     = Job.Type;
			// Parameters are cloned, not shared; the cast throws InvalidCastException if the
			// source dictionary does not implement ICloneable.
			this.m_Parameters = (Misc.Util.IParamDictionary)((ICloneable)Job.Parameters).Clone();
			this.m_Result   = Job.Result;
			this.m_InternalResult = Job.InternalResult;
			this.m_bRememberJob   = Job.RememberJob;
		}

		/// <summary>
		/// returns a clone of an existing Job
		/// </summary>
		public object Clone()
		{
			// The clone keeps the same ID as this job.
			return new TranscodeJob(this);
		}
		#endregion

		#region ITranscodeJob (Properties )
		public Guid ID		{ get{ return this.m_ID; } }
		public Guid ClientID	{ get{ return this.m_ClientID; }  set{ this.m_ClientID = value; } }
		public string DisplayText { get { return this.m_DisplayText; } set { this.m_DisplayText = value; } }
		public string Type		{ get{ return this.m_Type; }      set{ this.m_Type = value; } }
		public Misc.Util.IParamDictionary Parameters  { get{ return this.m_Parameters; }  }

		public ErrorCode Result { get { return m_Result; } set { m_Result = value; } }
		public int InternalResult { get { return m_InternalResult; } set { m_InternalResult = value; } }

		public bool RememberJob { get { return m_bRememberJob; } set { m_bRememberJob = value; } }
		public TimeSpan TimeNeeded { get { return m_TimeNeeded; } set { m_TimeNeeded = value; } }
		#endregion

		#region Methods
		public override string ToString()
		{
			// A parameter of the wrong type makes a cast throw; any exception falls back to the
			// default type name.
			try
			{
				string sourcePath = (string)this.Parameters[TranscodeJobParams.SourcePath];
				CompressionProfile profile = (CompressionProfile)Parameters[TranscodeJobParams.CompressionProfile];
				// The "source -> profile" form is used only when both parameters are present.
				if ((sourcePath!= null)&&(profile!=null))
				{
					return string.Format("{0} -> {1}", sourcePath, profile.ToString());
				}
			}
			catch
			{
			}
			return base.ToString ();
		}
		#endregion
	}

	/// <summary>
	/// Represents the paramter dictionary for the transcoding job
	/// </summary>
	/// 
	[Serializable]
	internal class TranscodeJobParameters : Misc.Util.ParamDictionaryBase
	{
		#region Variables
		/// <summary>
		/// Shared by all instances and built once, on the first GetParameterInfos call.
		/// </summary>
		static Misc.Util.ParameterInfo[] s_Infos;
		#endregion

		#region Constructor
		public TranscodeJobParameters()
		{
		}
		#endregion

		#region Methods
		/// <summary>
		/// returns all available parameters of the taskmanager
		/// </summary>
		/// <returns></returns>
		public override Misc.Util.ParameterInfo[] GetParameterInfos()
		{
			if (s_Infos == null)
			{	// initialize parameter infos
				s_Infos = new Misc.Util.ParameterInfo[]
					{
// job params:
						new Misc.Util.ParameterInfo(TranscodeJobParams.SourcePath, typeof(string)),
						new Misc.Util.ParameterInfo(TranscodeJobParams.DestinationPath, typeof(string)),
						new Misc.Util.ParameterInfo(TranscodeJobParams.MediaType, typeof(WELTETIX.BaseMedia.MediaTypes)),
						new Misc.Util.ParameterInfo(TranscodeJobParams.CompressionProfile, typeof(CompressionProfile)),
						new Misc.Util.ParameterInfo(TranscodeJobParams.Title, typeof(string)),
					};
			}
			return s_Infos;
		}
		#endregion
	}
}
