/*
 * Cuts a growing MPEG transport stream file into byte-range segments of about Duration seconds and
 * keeps them in an m3u playlist. Run reloads the playlist through m3uReader and starts a worker
 * thread. The worker takes the first queued segment, waits until the file holds a PCR, then lets
 * TransportStreamAnalyzer grow the segment packet by packet until a PCR passes the next time
 * boundary and a PAT packet follows. Closed segments go into the shared segment list, which is
 * locked on every access, and Flush or Stop write the fixed ones back through m3uWriter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace WELTETIX.Misc.Media
{
  internal class SegmenterParameter
  {
    /// <summary>
    /// Datasize for PCR search
    /// </summary>
    public static int CacheSize = TransportPacket.PacketLength * 50; // 50 transport packets

    /// <summary>
    /// Minimum segments for availability
    /// </summary>
    public static int SegmentStartCount = 2; // duration = 6s

    /// <summary>
    /// Default Segment duration [s]
    /// </summary>
    public static int SegmentDuration = 3;   // default = 3s, 5s (too long!)

    /// <summary>
    /// Maximum segment count 
    /// </summary>
    public static int SegmentMaxCount = 400;

    /// <summary>
    /// Delay for next segment search when pcr timeline is not reached
    /// </summary>
    public static int DelayForNextSegmentSearch = 300;
  }

  /// <summary>
  /// A byte range inside a stream file; Fixed means its end is known, and the Empty value has a
  /// null File and counts as fixed.
  /// </summary>
  internal struct Segment
  {
    public string File;
    public long Offset;
    public long Length;
    public bool Fixed;
    public DateTime TS;

    private Segment(bool bFixed)
    {
      File = null;
      Offset = 0;
      Length = 0;
      Fixed = bFixed;
      TS = DateTime.Now;
    }

    public Segment(string file, long offset, long length)
    {
      File = file;
      Offset = offset;
      Length = length;

      // A segment could be already finished...
      Fixed = length > 0;
      TS = DateTime.Now;
    }

    public string Uri
    { // http://msdn.microsoft.com/en-us/library/ff403106(VS.85).aspx
      // Builds the playlist entry from File, with its Temp path part swapped for the ChannelStream
      // part, followed by the offset and length query parameters; File must not be null, so Empty
      // has no Uri.
      get { return string.Format("{0}?{1}={2}&{3}={4}", File.Replace(TvUriPath.Temp, TvUriPath.ChannelStream), TvUriPath.ParamOffset, Offset, TvUriPath.ParamLength, Length); }
    }

    public bool IsFixed
    {
      get { return Fixed; }
    }

    public bool IsEmpty
    {
      get { return File == null; }
    }

    public static Segment Empty = new Segment(true);
  }

  internal class m3uFragments
  {
    /// <summary>
    /// The comment prefix includes the space, so tags such as "#EXTINF:" or "#EXT-X-..." are not
    /// treated as comments by m3uReader.
    /// </summary>
    public static string COMMENT = "# ";
    public static string EXTM3U = "#EXTM3U";
    public static string EXTPCTV = "# WELTETIX-SEGMENTER";
    public static string SEGSTART = "#EXTINF:";
    public static string EXTEOF = "#EXT-X-ENDLIST";
  }

  internal class m3uReader
  {
    private TextReader m_TextReader;

    public m3uReader(TextReader tr)
    {
      m_TextReader = tr;
    }

    /// <summary>
    /// Consumes exactly the first two lines and accepts the file only when they are the m3u header
    /// and the marker written by WriteHeader; a playlist from WriteDummy lacks the marker and is
    /// rejected.
    /// </summary>
    public bool IsSupported()
    { // Do not read beyond EXTM3U (indicator for WELTETIX m3u file - used by output proxy)
      string row = m_TextReader.ReadLine();
      if (row != m3uFragments.EXTM3U)
        return false;

      row = m_TextReader.ReadLine();
      if (row != m3uFragments.EXTPCTV)
        return false;

      return true;
    }

    /// <summary>
    /// Skips rows until one starts with the segment marker and returns that row alone, leaving row
    /// on it so ReadSegment starts there; with no such row, row ends null and the result is empty.
    /// </summary>
    public string ReadInfo(ref string row)
    {
      string info = string.Empty;

      do
      {
        if (row.StartsWith(m3uFragments.SEGSTART))
        {
          info += row;
          break;
        }
        row = m_TextReader.ReadLine();
      } while (row != null);

      return info;
    }

    /// <summary>
    /// Returns one segment per call and leaves row on the line after its uri, so the next call
    /// continues from there; Empty comes back once row reaches null.
    /// </summary>
    public Segment ReadSegment(ref string row)
    {
      // SEGSTART must not be available (either during read or reaching EOF)

      // Note: Comments are not part of segment definition

      while (row != null)
      { // Read next segment start

        if (!row.StartsWith(m3uFragments.COMMENT))
        {
          if (row.StartsWith(m3uFragments.SEGSTART))
          {
            // Segement fragment?offset=0&length=0

            string uri = m_TextReader.ReadLine();

            // For a uri "a.ts?X=188&Y=376", where X and Y are the offset and length parameter
            // names, file becomes "a.ts" and the loop below sets offset 188 and length 376.
            int idx = uri.IndexOf('?');
            string file = uri; // segment file url
            if (idx >= 0)
            {
              file = file.Remove(idx);
              uri = uri.Substring(idx + 1);
            }

            // Load segment params
            long offset = 0;
            long length = 0;

            // Unknown parameters and values that do not parse are ignored, so a missing length
            // stays 0 and the segment comes back unfixed.
            foreach (string parameter in uri.Split(new char[] { '&' }))
            {
              if (Param2Value(parameter, TvUriPath.ParamOffset, ref offset))
                continue;

              if (Param2Value(parameter, TvUriPath.ParamLength, ref length))
                continue;
            }

            row = m_TextReader.ReadLine();

            return new Segment(file, offset, length);
          }
        }
        // Comments and any other row that is not a segment start advance the reader by two lines,
        // so the row right after such a row is never examined.
        row = m_TextReader.ReadLine();
        row = m_TextReader.ReadLine();
      }

      return Segment.Empty;
    }

    public bool ReadEoF(ref string row)
    {
      // Checks only the current row; row must not be null.
      return row.StartsWith(m3uFragments.EXTEOF);
    }

    /// <summary>
    /// With paramName "x", "x=42" sets value to 42 and returns true, while "x=abc" or "y=1" return
    /// false and leave value unchanged.
    /// </summary>
    private static bool Param2Value(string parameter, string paramName, ref long value)
    {
      paramName += "=";
      if (!parameter.StartsWith(paramName))
        return false;

      long l;
      string valStr = parameter.Substring(paramName.Length);
      if (!long.TryParse(valStr, out l))
        return false;

      value = l;
      return true;
    }
  }

  internal class m3uWriter
  {
    private TextWriter m_Writer;
    private long m_Duration;

    public m3uWriter(TextWriter writer, long duration)
    {
      m_Writer = writer;
      m_Duration = duration;
    }

    /// <summary>
    /// Writes a single 1000 second entry covering offset 0 and a very large length of the file part
    /// of uri, with no marker line and no end tag.
    /// </summary>
    public void WriteDummy(string uri)
    {
      m_Writer.WriteLine(m3uFragments.EXTM3U);
      m_Writer.WriteLine("#EXT-X-TARGETDURATION:1000");
      m_Writer.WriteLine("#EXT-X-MEDIA-SEQUENCE:1");
      m_Writer.WriteLine(string.Format("{0}{1}, dummy", m3uFragments.SEGSTART, 1000)); // 1000 secs

      string[] fragments = uri.Split(new char[] { '?' });
      var seg = new Segment(fragments[0], 0, 1000000000); // big number length
      m_Writer.WriteLine(seg.Uri);
    }

    /// <summary>
    /// The marker line written here is what m3uReader.IsSupported checks; a non-empty info row
    /// replaces the target duration line.
    /// </summary>
    public void WriteHeader(string info)
    {
      m_Writer.WriteLine(m3uFragments.EXTM3U);
      m_Writer.WriteLine(m3uFragments.EXTPCTV);

      if (string.IsNullOrEmpty(info))
        m_Writer.WriteLine("#EXT-X-TARGETDURATION:" + m_Duration);
      else
        m_Writer.WriteLine(info);
    }

    public void WriteSequenceStart(int sequenceCount)
    {
      m_Writer.WriteLine(string.Format("#EXT-X-MEDIA-SEQUENCE:{0}", sequenceCount));
    }

    public bool WriteSegment(Segment seg)
    { // Return false if segment is not fixed
      if (!seg.IsFixed)
        return false;

      // Every entry advertises the configured duration, not a measured time span.
      m_Writer.WriteLine(string.Format("{0}{1},", m3uFragments.SEGSTART, m_Duration));

      m_Writer.WriteLine(seg.Uri);

      return true;
    }

    public void WriteEOF()
    {
      m_Writer.WriteLine(m3uFragments.EXTEOF);
    }
  }

  internal class TransportStreamAnalyzer
  {
    private string m_Path;
    /// <summary>
    /// One read block of 50 packets; both scans step through the file in blocks of this size.
    /// </summary>
    private static int CacheSize = SegmenterParameter.CacheSize;
    private long m_CacheStart;
    private long m_CacheLength;
    private byte[] m_Cache;

    /// <summary>
    /// Kept between FindPCRTime calls: set once a PCR beyond the boundary is seen and cleared when
    /// the next PID 0 packet closes the segment, so a boundary found at the end of the available
    /// data still applies when scanning resumes.
    /// </summary>
    private bool m_Wait4PID0;

    /// <summary>
    /// Reopens the file on each call with FileShare.ReadWrite so it can still be written elsewhere,
    /// and needs exactly size bytes; a shorter read returns false and keeps the previous cache
    /// bounds.
    /// </summary>
    private bool __Load(long offset, int size)
    {
      if (m_Cache == null || m_Cache.Length < size)
        m_Cache = new Byte[size];

      using (FileStream fs = new FileStream(m_Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
      {
        long pos = fs.Seek(offset, SeekOrigin.Begin);
        if (pos != offset)
          return false;

        int read = fs.Read(m_Cache, 0, size);
        if (read != size)
          return false;

        m_CacheStart = offset;
        m_CacheLength = size;
      }
      return true;
    }

    public TransportStreamAnalyzer(string path)
    {
      m_Path = path;
      m_CacheStart = 0;
      m_CacheLength = 0;

      m_Wait4PID0 = false;
    }

    /// <summary>
    /// Scans from offset in whole blocks and returns the first PCR found; a block that cannot be
    /// read in full is skipped, and DateTime.MinValue means no PCR was found.
    /// </summary>
    public DateTime GetPCRTime(long offset, long size)
    {
      var pcrTime = DateTime.MinValue;

      long current = offset;
      while (current < offset + size)
      {
        if (__Load(current, CacheSize))
        {
          TransportPacket tp = new TransportPacket(m_Cache, 0);

          int idx = 0;
          while (idx < CacheSize)
          {
            tp.StartIdx = idx;

            if (TransportPacketHelper.GetPCR(tp, ref pcrTime))
              return pcrTime;

            idx += TransportPacket.PacketLength;
          }
        }
        current += CacheSize;
      }
      return pcrTime;
    }

    /// <summary>
    /// Extends current from its end offset, block by block, and returns true once the segment is
    /// closed; it returns false when the next full block is not yet in the file.
    /// </summary>
    public bool FindPCRTime(ref Segment current, ref DateTime segmentStreamEndtime)
    {
      FileInfo fi = new FileInfo(m_Path);

      long current_offset = current.Offset + current.Length;
      while (current_offset < fi.Length)
      {
        if (!__Load(current_offset, CacheSize))
          break;

        TransportPacket tp = new TransportPacket(m_Cache, 0);
        DateTime pcr = DateTime.MinValue;

        int idx = 0;
        while (idx < CacheSize)
        {
          tp.StartIdx = idx;
          // Length grows before the checks, so the closing PID 0 packet belongs to this segment,
          // and growth already made stays in the ref segment when false is returned.
          current.Length += TransportPacket.PacketLength;

          // use first PID 0 after new timesegment
          if (m_Wait4PID0 && tp.PID == 0) // PID0 = PAT table
          {
            current.TS = DateTime.Now;
            m_Wait4PID0 = false;
            return true; // == Fixed
          }

          // find next PCR, signalling a new time period
          if (TransportPacketHelper.GetPCR(tp, ref pcr) && pcr > segmentStreamEndtime)
          {
            // now scan for first PID 0, after PCR
            m_Wait4PID0 = true;
          }

          idx += TransportPacket.PacketLength;
        }
        current_offset += CacheSize;
      }

      return false; // == !Fixed
    }
  }

  public class Segmenter
  {
    private string m_m3uPath;
    private string m_SegmentRoot;
    private string m_m3uInfo;
    private List<Segment> m_Segments = new List<Segment>();
    private bool m_Flushed;
    private System.Threading.Thread m_Thread;
    private bool m_ThreadRun; // = false;

    public Segmenter(string fileRoot, string m3uPath)
    {
      m_m3uPath = m3uPath;
      m_SegmentRoot = fileRoot;

      Duration = SegmenterParameter.SegmentDuration;
      // With the defaults, 400 segments times 3 s gives 1200 s, which Save turns back into at most
      // 400 listed segments.
      MaxDuration = SegmenterParameter.SegmentMaxCount * Duration;
    }

    public string m3u
    {
      get { return m_m3uPath; }
    }

    public long Duration
    {
      get;
      set;
    }

    public long MaxDuration
    {
      get;
      set;
    }

    public static int StartSegCount = SegmenterParameter.SegmentStartCount;

    /// <summary>
    /// Loads the playlist before the worker starts; a later call reloads it but keeps the existing
    /// thread.
    /// </summary>
    public void Run()
    {
      Load(m_Segments, m_m3uPath);

      if (m_Thread == null)
      {
        m_Thread = new Thread(Worker);
        m_Thread.Priority = ThreadPriority.Normal;

        ThreadRun = true;

        m_Thread.Start();
      }
    }

    /// <summary>
    /// Signals the worker, waits for it to end, then writes the playlist even if the worker had
    /// already stopped.
    /// </summary>
    public void Stop()
    {
      if (m_Thread != null && m_Thread.IsAlive)
      {
        ThreadRun = false;
        m_Thread.Join();
        m_Thread = null;
      }

      Flush();
    }

    /// <summary>
    /// Writes only when the worker added a segment since the last load or save.
    /// </summary>
    public void Flush()
    {
      if (m_Flushed)
        return;

      Save(m_Segments, m_m3uPath);
    }

    public bool IsRunning
    {
      get { return ThreadRun; }
    }

    /// <summary>
    /// Needs at least StartSegCount segments, and the first one must be fixed.
    /// </summary>
    public bool IsValid
    {
      get
      {
        if (m_Segments.Count >= StartSegCount)
          return m_Segments[0].IsFixed;

        return false;
      }
    }

    /// <summary>
    /// Ignores a path already in the list; the new entry has length 0 and stays unfixed until the
    /// worker closes it.
    /// </summary>
    public void Addfile(string segmentPath)
    {
      segmentPath = segmentPath.Replace('\\', '/'); // HLS uri uses / (slash) only and dont support URL escaping!

      lock (m_Segments)
      {
        foreach (var segment in m_Segments)
        {
          if (segment.File == segmentPath)
          { // Duplicate
            return;
          }
        }

        m_Segments.Add(new Segment(segmentPath, 0, 0));
      }
    }

    /// <summary>
    /// Errors are swallowed, and m_Flushed is set even on failure, so a failed load is not followed
    /// by a save until a new segment arrives.
    /// </summary>
    private void Load(IList<Segment> segments, string m3uPath)
    {
      try
      {
        // Load last segments from m3u file (if valid)
        var fi = new FileInfo(m3uPath);
        if (!fi.Exists || fi.Length == 0)
          return;

        long tsLength = fi.Length;

        using (TextReader tr = new StreamReader(m3uPath))
        {
          var m3uReader = new m3uReader(tr);

          if (m3uReader.IsSupported())
          {
            string row = tr.ReadLine();

            // Read and save info data before #MEDIA-SEQUENCE tag
            m_m3uInfo = m3uReader.ReadInfo(ref row);

            // Searching segments in m3u file and save them into list (segments)
            Segment seg;
            lock (segments)
            {
              segments.Clear();
              while (!(seg = m3uReader.ReadSegment(ref row)).IsEmpty)
                segments.Add(seg);

              if (segments.Count > 0)
              {
                Segment last = segments[segments.Count - 1];
                // tsLength is the playlist file's own length; when it differs from the last
                // segment's end offset, that segment is marked unfixed, so Save stops before it.
                if (tsLength != (last.Offset + last.Length))
                {
                  last.Fixed = false; // load remaining data from m3u
                  segments[segments.Count - 1] = last;
                }
              }
            }

            m3uReader.ReadEoF(ref row); // check it - not used here
          }
        }
      } catch { } finally { m_Flushed = true; }
    }

    /// <summary>
    /// Rewrites the whole playlist; writing stops at the first unfixed segment, and Duration must
    /// be above zero for the count below.
    /// </summary>
    private void Save(IList<Segment> segments, string m3uPath)
    {
      try
      {
        using (TextWriter tw = new StreamWriter(m3uPath, false))
        {
          var m3uWriter = new m3uWriter(tw, this.Duration);

          m3uWriter.WriteHeader(m_m3uInfo);

          lock (segments)
          {
            if (segments.Count > 0)
            {
              // maxSegments is MaxDuration divided by Duration, rounded up: 1200 and 3 give 400,
              // so with 450 segments iStart is 50 and the media sequence starts at 51.
              int maxSegments = (int)((MaxDuration + Duration - 1) / Duration);
              int iStart = (segments.Count > maxSegments) ? segments.Count - maxSegments : 0;

              m3uWriter.WriteSequenceStart(iStart + 1);

              for (int i = iStart; i < segments.Count; i++)
              {
                if (!m3uWriter.WriteSegment(segments[i]))
                  break; // = not fixed
              }
            }

            m_Flushed = true;
          }
        }
      } catch { }
    }

    private bool ThreadRun
    { // multithreading safe
      get { lock (this) return m_ThreadRun; }
      set { lock (this) m_ThreadRun = value; }
    }

    /// <summary>
    /// Polls every 50 ms so that clearing ThreadRun ends it without an endless sleep; it takes the
    /// oldest list entry out as the segment being grown.
    /// </summary>
    private void Worker()
    {
      try
      {
        var segment = Segment.Empty;

        // task cancelation was implemented by polling
        while (ThreadRun && segment.IsEmpty)
        {
          lock (m_Segments)
          {
            if (m_Segments.Count > 0)
            {
              segment = m_Segments[0];
              m_Segments.RemoveAt(0);
              break; // JoinableTask requirement - Thread.Sleep infinite not allowed - task.join() will not terminate!
            }
          }
          Thread.Sleep(50);
        }

        if (segment.IsEmpty)
        {
          return;
        }

        // Drops the first character of the stored path; if that path began with '/', Path.Combine
        // would otherwise return it without the root.
        string transportStreamPath = Path.Combine(m_SegmentRoot, segment.File.Substring(1));

        var tsa = new TransportStreamAnalyzer(transportStreamPath);

        DateTime firsttime = DateTime.MinValue; // first segment time stamp [max. 80ms]
        while (true)
        {
          if (!ThreadRun)
            return;

          var fi = new FileInfo(transportStreamPath);
          if (fi.Exists)
          {
            firsttime = tsa.GetPCRTime(0, fi.Length);
            if (firsttime != DateTime.MinValue)
              break; // pcr exists
          }

          Thread.Sleep(50);
        }

        // Boundaries lie at multiples of Duration after the first PCR, counted from the list size:
        // with an empty list and 3 s the first is 3 s in, and after one closed segment it is 6 s.
        DateTime ts = firsttime.AddSeconds((m_Segments.Count + 1) * Duration);

        while (ThreadRun)
        {
          if (!tsa.FindPCRTime(ref segment, ref ts))
          {
            Thread.Sleep(SegmenterParameter.DelayForNextSegmentSearch);
            continue;
          }

          lock (m_Segments)
          {
            segment.Fixed = true;
            m_Segments.Add(segment);
            m_Flushed = false;

            // The next segment starts right where the closed one ends and begins with length 0.
            segment = new Segment(segment.File, segment.Offset + segment.Length, 0);
            ts = firsttime.AddSeconds((m_Segments.Count + 1) * Duration);
          }
        }
      }
      catch { }
      finally
      {
        // Reset here so that IsRunning reports false whether the worker was stopped or ended on an
        // exception.
        ThreadRun = false;
      }
    }
  }
}
