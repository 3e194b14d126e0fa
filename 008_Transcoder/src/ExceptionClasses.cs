/*
 * Exception for transcoding failures that stores its ErrorCode in the inherited HResult, which the
 * ErrorCode property casts back; constructors given no code record GENERAL_ERROR.
 */
using System;
using System.Runtime.Serialization;

namespace WELTETIX.Transcode
{
    [Serializable]
    public class TranscodeException : Exception
    {
        public TranscodeException(string message)
            : base(message)
        {
            HResult = (int)ErrorCode.GENERAL_ERROR;
        }

        public TranscodeException(string message, Exception innerException)
            : base(message, innerException)
        {
            HResult = (int)ErrorCode.GENERAL_ERROR;
        }

        public TranscodeException(string message, ErrorCode Code, Exception innerException)
            : base(message, innerException)
        {
            HResult = (int)Code;
        }

        /// <summary>
        /// No message is passed, so Message falls back to the base Exception default text.
        /// </summary>
        public TranscodeException(ErrorCode Code)
        {
            HResult = (int)Code;
        }

        public TranscodeException(string Message, ErrorCode Code)
            : base(Message)
        {
            HResult = (int)Code;
        }

        /// <summary>
        /// HResult is not set here; the base deserialization constructor restores it, and with it
        /// ErrorCode, from the serialized data.
        /// </summary>
        public TranscodeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Reads HResult directly, so any value there comes back cast, even one matching no named
        /// member.
        /// </summary>
        public ErrorCode ErrorCode
        {
            get 
            {
                return (ErrorCode)HResult;
            } 
        }
    }
}
