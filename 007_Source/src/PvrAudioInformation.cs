/*
 * Wraps a PVR audio stream as AudioInformation, taking channel count and format from the stream
 * type and copying language and audio type from the stream. Equality and hash code both depend
 * only on the stream's Pid.
 */
using System;
using WELTETIX.Misc.Media;
using WELTETIX.TV.PvrManager;
using Interop.TaldeVel;


namespace WELTETIX.TV.Assistant
{
    public class PvrAudioInformation : AudioInformation
    {
        public PvrAudioInformation()
        {
            AudioStream = null;
        }

        /// <summary>
        /// audioStream is dereferenced, so it must not be null. Bitrate and SampleRate are fixed at
        /// 0. Example: an AC3 stream gives 6 channels and Ac3; an unlisted type gives 0 channels
        /// and Undefined.
        /// </summary>
        public PvrAudioInformation(IAudioStream audioStream)
        {
            AudioStream = audioStream;

            this.Bitrate = 0;

            switch (audioStream.Type)
            {
                case _MediaStreamType.eMediaStreamTypeAudioAc31Dd:
                    this.Channels = 6;
                    this.Format = AudioFormat.Ac3;
                    break;
                case _MediaStreamType.eMediaStreamTypeAudioAc31DdPlus:
                    this.Channels = 8;
                    this.Format = AudioFormat.Ac3Plus;
                    break;
                case _MediaStreamType.eMediaStreamTypeAudioMpegL1:
                    this.Channels = 2;
                    this.Format = AudioFormat.Mpeg;
                    break;
                case _MediaStreamType.eMediaStreamTypeAudioMpegL2:
                    this.Channels = 2;
                    this.Format = AudioFormat.Mpeg2;
                    break;
                default:
                    this.Channels = 0;
                    this.Format = AudioFormat.Undefined;
                    break;
            }

            this.Language = audioStream.LanguageCode;

            this.SampleRate = 0;

            this.Type = audioStream.AudioType;
        }

        public IAudioStream AudioStream { get; set; }

        /// <summary>
        /// Two instances are equal when neither has a stream or when their streams have the same
        /// Pid, even if the stream objects differ; this matches GetHashCode, which returns 0
        /// without a stream and the Pid otherwise.
        /// </summary>
        public override bool Equals(object obj)
        {
            PvrAudioInformation info = obj as PvrAudioInformation;
            if (info == null)
            {
                return false;
            }

            if ((null == this.AudioStream))
            {
                return (null == info.AudioStream);
            }

            if (null == info.AudioStream)
            {
                return (null == this.AudioStream);
            }

            return this.AudioStream.Pid == info.AudioStream.Pid;
        }

        public override int GetHashCode()
        {
            if (null == this.AudioStream)
            {
                return 0;
            }

            return this.AudioStream.Pid;
        }
    }
}
