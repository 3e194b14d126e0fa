/*
 * Holds one media stream's integer parameters keyed by property id. It moves them between a COM
 * stream object, a text form, and a stream created in an IMediaStreams3 collection. The text form
 * is comma-separated id:value pairs, written by Serialize and read by the string constructor.
 * CopyToPvrMediaStream uses the stored super type to create the target stream and writes every
 * other stored key into it.
 */
using System;
using System.Runtime.InteropServices;
using WELTETIX.QUASL;

namespace WELTETIX.TV.PvrManager
{
	[ComVisible(true)]
	public class PvrMediaStream :
		PvrObject<Interop.TaldeVel._MediaStreamProperty>
	{

		public PvrMediaStream (Interop.TaldeVel._MediaStreamType type)
		{
			m_Params[(int)Interop.TaldeVel._MediaStreamProperty.MEDIA_SUPER_TYPE] = type;
		}

		public PvrMediaStream(Interop.TaldeVel.IGetSetParamDisp stream)
		{
			CopyLongParam(stream, (int)Interop.TaldeVel._MediaStreamProperty.MEDIA_FORMAT_TYPE);
			CopyLongParam(stream, (int)Interop.TaldeVel._MediaStreamProperty.MEDIA_SUPER_TYPE);
			CopyLongParam(stream, (int)Interop.TaldeVel._MediaStreamProperty.CONTROL_COMMAND);
			CopyLongParam(stream, (int)Interop.TaldeVel._MediaStreamProperty.PID);
			CopyLongParam(stream, (int)Interop.TaldeVel._MediaStreamProperty.LANGUAGE_TYPE);
			CopyLongParam(stream, (int)Interop.TaldeVel._MediaStreamProperty.STREAM_MODE);
			CopyLongParam(stream, (int)Interop.TaldeVel._MediaStreamProperty.BLOCK_COLLECT);
			CopyLongParam(stream, (int)Interop.TaldeVel._MediaStreamProperty.NOT_MUXED);
			CopyLongParam(stream, (int)Interop.TaldeVel._MediaStreamProperty.COMPONENT_TAG);
			CopyLongParam(stream, (int)Interop.TaldeVel._MediaStreamProperty.EVENT_PID);
			CopyLongParam(stream, (int)Interop.TaldeVel._MediaStreamProperty.IS_TELETEXT_VALID);
		}

		public PvrMediaStream(string streamInfos)
		{
			// An empty string yields a stream with no parameters; a null string throws here.
			if (streamInfos.Length == 0)
			{
				return;
			}
			foreach (string info in streamInfos.Split(new char[] { ',' }))
			{
				// Each pair is parsed on its own. For "4:100,x,5", key 4 gets 100; "x" fails
				// parsing and "5" has no value part, so both are only logged and skipped. A
				// repeated id overwrites the earlier value.
				try
				{
					string[] kv = info.Split(new char[] { ':' });
					m_Params[int.Parse(kv[0])] = int.Parse(kv[1]);
				}
				catch (Exception e)
				{
					PTrace.DERR(e.Message);
				}
			}
		}

		public static string Serialize(Interop.TaldeVel.IGetSetParamDisp stream)
		{
			string s = string.Empty;
			SerializeLongParam(ref s, stream, (int)Interop.TaldeVel._MediaStreamProperty.MEDIA_FORMAT_TYPE);
			SerializeLongParam(ref s, stream, (int)Interop.TaldeVel._MediaStreamProperty.MEDIA_SUPER_TYPE);
			SerializeLongParam(ref s, stream, (int)Interop.TaldeVel._MediaStreamProperty.CONTROL_COMMAND);
			SerializeLongParam(ref s, stream, (int)Interop.TaldeVel._MediaStreamProperty.PID);
			SerializeLongParam(ref s, stream, (int)Interop.TaldeVel._MediaStreamProperty.LANGUAGE_TYPE);
			SerializeLongParam(ref s, stream, (int)Interop.TaldeVel._MediaStreamProperty.STREAM_MODE);
			SerializeLongParam(ref s, stream, (int)Interop.TaldeVel._MediaStreamProperty.BLOCK_COLLECT);
			SerializeLongParam(ref s, stream, (int)Interop.TaldeVel._MediaStreamProperty.NOT_MUXED);
			SerializeLongParam(ref s, stream, (int)Interop.TaldeVel._MediaStreamProperty.COMPONENT_TAG);
			SerializeLongParam(ref s, stream, (int)Interop.TaldeVel._MediaStreamProperty.EVENT_PID);
			SerializeLongParam(ref s, stream, (int)Interop.TaldeVel._MediaStreamProperty.IS_TELETEXT_VALID);
			return s;
		}

		public static void SerializeLongParam(ref string s, Interop.TaldeVel.IGetSetParamDisp gspd, int id)
		{
			int val = 0;
			if (GetLongParam(gspd, id, ref val))
			{
				// Adds a comma only after the first pair, so id 2 with value 7 followed by id 5
				// with value 0 gives "2:7,5:0". A parameter for which GetLongParam returns false
				// is left out.
				s += string.Format(s.Length == 0 ? "{0}:{1}" : ",{0}:{1}", id, val);
			}
		}

		public void CopyToPvrMediaStream(Interop.TaldeVel.IMediaStreams3 mediaStreams)
		{
			object item = null;
			Interop.TaldeVel._MediaStreamType type =
				(Interop.TaldeVel._MediaStreamType)m_Params[(int)Interop.TaldeVel._MediaStreamProperty.MEDIA_SUPER_TYPE];
			mediaStreams.Create(type, ref item);
			Interop.TaldeVel.IGetSetParamDisp stream =
				item as Interop.TaldeVel.IGetSetParamDisp;
			if (null != stream)
			{
				foreach (int key in m_Params.Keys)
				{
					// The super type was already fixed by Create, so it is not written again. A
					// failed write of any other key is logged, and the remaining keys are still
					// tried.
					if (key != (int)Interop.TaldeVel._MediaStreamProperty.MEDIA_SUPER_TYPE)
					{
						try
						{
							stream.SetLongParam(key, (int)m_Params[key]);
						}
						catch (Exception e)
						{
							PTrace.DERR(e.Message);
						}
					}
				}
			}
			// The item is added even when it is not an IGetSetParamDisp and so received no
			// parameters.
			mediaStreams.Add(item);
		}

		public override void GetObjectParam(int Id, ref object val)
		{
			if (Id == (int)Interop.TaldeVel._MediaStreamProperty.MEDIA_STREAM_OBJECT)
			{
				// Returns a shallow copy, so reference-type fields are shared with this instance
				// rather than duplicated.
				val = this.MemberwiseClone();
				return;
			}
			base.GetObjectParam(Id, ref val);
		}
	}
}
