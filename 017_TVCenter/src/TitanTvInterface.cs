/*
 * Imports a TitanTV program listing in XML and turns each program element into a recording task
 * registered with the global task manager. The root must be tv-program-info or tv-viewer-info with
 * version exactly 1.0; otherwise nothing is read and false is returned. Child elements fill a
 * TitanTvProgram, and when the program closes, its start and end times are built and a channel is
 * looked up. A program with no matching channel stops the import with false, but tasks added for
 * earlier programs stay registered. Malformed numbers, dates or times throw from the parse calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using WELTETIX.TV.Channels;
using WELTETIX.TV.Tasks;

namespace TvApp
{

  public class TitanTV
  {
    public static bool AddRecordingTasks(string filename)
    {
      if (!File.Exists(filename))
      {
        return false;
      }

      XmlReaderSettings settings = new XmlReaderSettings();
      settings.IgnoreComments = true;
      settings.IgnoreWhitespace = true;
      using (XmlReader xmlReader = XmlReader.Create(filename, settings))
      {
        // Skips the declaration and other non-content nodes, so the root checks below see the
        // document element.
        xmlReader.MoveToContent();
        if (!xmlReader.IsStartElement("tv-program-info") && !xmlReader.IsStartElement("tv-viewer-info"))
        {
          return false;
        }

        string version = xmlReader.GetAttribute("version");
        if (version != "1.0")
        {
          return false;
        }

        TitanTvProgram program = null;

        while(xmlReader.Read())
        {
          if (xmlReader.NodeType == XmlNodeType.Element)
          {
            if (xmlReader.Name == "program")
            {
              program = new TitanTvProgram();
            }
            else if (xmlReader.Name == "station")
            {
              program.station = xmlReader.ReadString();
            }
            else if (xmlReader.Name == "psip-major")
            {
              program.majorNo = int.Parse(xmlReader.ReadString());
            }
            else if (xmlReader.Name == "psip-minor")
            {
              program.minorNo = int.Parse(xmlReader.ReadString());
            }
            else if (xmlReader.Name == "program-title")
            {
              program.title = xmlReader.ReadString();
            }
            else if (xmlReader.Name == "program-description")
            {
              program.description = xmlReader.ReadString();
            }
            else if (xmlReader.Name == "start-date")
            {
              // The text must be exactly eight digits: year, month, day; the result is midnight of
              // that day.
              program.startDate = DateTime.ParseExact(xmlReader.ReadString(), "yyyyMMdd", CultureInfo.InvariantCulture);
            }
            else if (xmlReader.Name == "start-time")
            {
              program.startTime = TimeSpan.Parse(xmlReader.ReadString());
            }
            else if (xmlReader.Name == "end-date")
            {
              program.endDate = DateTime.ParseExact(xmlReader.ReadString(), "yyyyMMdd", CultureInfo.InvariantCulture);
            }
            else if (xmlReader.Name == "end-time")
            {
              program.endTime = TimeSpan.Parse(xmlReader.ReadString());
            }
          }
          else if (xmlReader.NodeType == XmlNodeType.EndElement)
          {
            if (xmlReader.Name == "program")
            {
              // program element is complete so create a new task for it
              var newTask = RecordHelper.CreateRecordingTask();

              newTask.RealStartTime = program.startDate.Add(program.startTime);
              newTask.RealEndTime = program.endDate.Add(program.endTime);
              
              // A null here means none of the three matching steps found a channel.
              newTask.Settings.Source = FindMatchingChannel(program);

              if (newTask.Settings.Source == null)
              {
                // Returns at once, so later programs in the file are never read.
                return false;
              }
              
              newTask.Settings.EpgData = program.title;
              
              TaskManager.Global.Add(newTask, EditOptions.None);

              // Cleared so that the next program element starts from a fresh object.
              program = null;
            }
          }
        }
      }

      return true;      
    }
    
    /// <summary>
    /// Holds the values of one program element while it is being read.
    /// </summary>
    internal class TitanTvProgram
    {
      public string station;
      public int majorNo;
      public int minorNo;
      public DateTime startDate;
      public TimeSpan startTime;
      public DateTime endDate;
      public TimeSpan endTime;
      public string title;
      public string description;
    }

    /// <summary>
    /// Tries three matches in order: the PSIP major and minor numbers (only when both are
    /// positive), then the exact station name, then the station text before its first '-'. In each
    /// step, the first channel in list order wins.
    /// </summary>
    private static IChannel FindMatchingChannel(TitanTvProgram program)
    {
      List<IChannelBase> channels = new List<IChannelBase>();
      App.Current.TvContext.ChannelManager.ChannelsGet(channels, typeof(Channel), null);

      // first try to find a match by PSIP major/minor
      if (program.majorNo > 0 && program.minorNo > 0)
      {
        foreach (IChannel channel in channels)
        {
          if (channel.MajorChannelNo == program.majorNo && channel.MinorChannelNo == program.minorNo)
          {
            return channel;
          }
        }
      }

      // if that fails then try by exact channel name match
      foreach (IChannel channel in channels)
      {
        // string.Compare without options compares case-sensitively under the current culture.
        if (string.Compare(channel.Name, program.station) == 0)
        {
          return channel;
        }
      }
      
      // if that fails then try with the first part only
      string[] station_parts = program.station.Split(new char[] { '-' });
      // Split always returns at least one element, so with no '-' this is the whole station name;
      // for example, "WXYZ-DT" gives "WXYZ".
      string part1 = station_parts[0];
      foreach (IChannel channel in channels)
      {
        // If the station starts with '-', part1 is empty and every name matches, so the first
        // channel is returned.
        if (channel.Name.StartsWith(part1))
        {
          return channel;
        }
      }

      return null;     
    }
  }
}
