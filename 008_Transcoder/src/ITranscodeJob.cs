using System;
using WELTETIX.Misc.Util;
namespace WELTETIX.Transcode
{
	/// <summary>
	/// Represents a single TranscodeJob. (Client and Server)
	/// </summary>
	public interface ITranscodeJob : ICloneable
	{
		/// <summary>
		/// ID of the job, unique, typically created on the server
		/// </summary>
		Guid ID { get; }

		/// <summary>
		/// ID of the client, that created this job
		/// </summary>
		Guid ClientID { get; set; }

		/// <summary>
		/// the entry text this job incorparates in the transcode stack
		/// </summary>
		string DisplayText { get; set; }

		/// <summary>
		/// the type of transcode job this instance parameters defines - see TranscodeJobType
		/// For video transcode, a TranscodeJob could have the type "TranscodeJobType.Transcode" and
		/// the following parameters:
		/// 
		///   Parameter					| Type			| Description
		///   TranscodeJobParams.SourcePath				 | string		| file path of source, e.g. "c:\input.mpg"
		///   TranscodeJobParams.DestinationPath		 | string		| file path of destination, e.g. "c:\output.avi
		///   
		///   Note: The associated TranscodeJobParams-Constants can be found in TranscodeJob.cs
		/// </summary>
		string Type { get; set; }

		/// <summary>
		/// job parameters. 
		/// see TranscodeJobType definition for required parameters of the specific type
		/// </summary>
		IParamDictionary Parameters { get; }


		/// <summary>
		/// The outcome of the job as an ErrorCode, with InternalResult carrying a separate integer
		/// code next to it.
		/// </summary>
		ErrorCode Result { get; set; }
		int InternalResult { get; set; }
		/// <summary>
		/// A plain flag carried with the job and copied when the job is cloned.
		/// </summary>
		bool RememberJob { get; set; }

		/// <summary>
		/// How long the job took; a new job starts with a zero TimeSpan until this is set.
		/// </summary>
		TimeSpan TimeNeeded { get; set; }
	}
} //namespace WELTETIX.Transcode
