/*
 * Exception carrying a MediaDetectResult that tells callers what kind of detection failure
 * occurred, with an optional message, and the standard serialization hooks.
 */
using System;
using System.Runtime.Serialization;

namespace WELTETIX.BaseMedia
{
    [Serializable()]
	public class MediaDetectException : Exception
	{
        private MediaDetectResult m_Result;

		public MediaDetectException(MediaDetectResult Result)
		{
            m_Result = Result;
		}

		/// <summary>
		/// The description becomes the exception's Message, and Result holds the outcome code.
		/// </summary>
		public MediaDetectException(MediaDetectResult Result, string Description) : base(Description)
		{
            m_Result = Result;
		}

        public MediaDetectResult Result
        {
            get { return m_Result; }
        }

        public MediaDetectException(SerializationInfo info, StreamingContext context) : base(info, context) 
        {
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context) 
        {
            base.GetObjectData(info, context);
        }
	}
}
