/*
 * Runs an external ffmpeg process to transcode one source file into one destination and reports
 * its progress. It finds the executable and the preset folder, turns a chosen *.ffpreset file into
 * parameters and builds the argument string from them. Setting Source, Destination or Preset calls
 * OnPropertyChanged, which rebuilds Commandline. Start launches the process with that string, and
 * every redirected output line goes to OnErrorDataReceived for progress, logging and text capture.
 * OnProcessExited then clears the running state. Start, Stop, the exit handler and the codec
 * listing all take lock(this), so they serialize against each other.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using WELTETIX.Misc.IO;
using WELTETIX.Misc.Util;

namespace WELTETIX.Misc.Media
{
    #region FFMpeg
    
    public class FFMpeg : INotifyPropertyChanged
    {
        #region Public Constants

        public const string Codec_AC3 = "ac3";

        #endregion

        #region Events

        /// <summary>
        /// Raised for each property change, and also once per captured line for TextOutput and for
        /// IsTranscoding. For lines and for exit it runs on the process reader or exit threads, not
        /// on the caller's thread.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// Checks the resolved path with File.Exists. When PathExecutable falls back to the bare
        /// name "ffmpeg", the check is against the current directory only.
        /// </summary>
        public static bool IsAvailable
        {
            get
            {
                return File.Exists(PathExecutable);
            }
        }

        /// <summary>Settings: where ffmpeg and its *.ffpreset files are (default: the TranscodeServer install folder; off Windows
        /// without it, the ffmpeg on the PATH and the presets folder beside the program).</summary>
        public static string ExecutablePath { get; set; }
        public static string PresetsPath { get; set; }

        /// <summary>
        /// Resolution order: the ExecutablePath setting, then ffmpeg.exe in the TranscodeServer
        /// subfolder under RootPath, then a search of PATH. On Windows the second step always wins,
        /// because IsTranscodeServerFolder does not check the folder there.
        /// </summary>
        public static string PathExecutable
        {
            get
            {
                if (!string.IsNullOrEmpty(ExecutablePath)) return ExecutablePath;
                String pathParent = Path.Combine(RootPath, WELTETIX.Misc.IO.InstallPath.TranscodeServerSubfolder);
                if (!IsTranscodeServerFolder(pathParent)) return OnPath("ffmpeg");
                return Path.Combine(pathParent, "ffmpeg.exe");
            }
        }

        /// <summary>
        /// Same order as PathExecutable: the PresetsPath setting, then "presets" in the
        /// TranscodeServer subfolder, else "presets" beside the running program's base directory.
        /// </summary>
        public static string PathPresets
        {
            get
            {
                if (!string.IsNullOrEmpty(PresetsPath)) return PresetsPath;
                String pathParent = Path.Combine(RootPath, WELTETIX.Misc.IO.InstallPath.TranscodeServerSubfolder);
                if (!IsTranscodeServerFolder(pathParent)) return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "presets");
                return Path.Combine(pathParent, "presets");
            }
        }

        /// <summary>
        /// The file names, with extension, of every *.ffpreset file in PathPresets. The list is
        /// built on first read and kept for the process lifetime, so files added later or a later
        /// change of PresetsPath are not seen.
        /// </summary>
        public static IList<string> Presets
        {
            get
            {
                // Init on demand
                if (s_Presets == null)
                {
                    InitPresets();
                }

                return s_Presets;
            }
        }

        /// <summary>
        /// Caller-supplied values that replace preset values in BuildCommandline. A value is used
        /// only if its name is in AllowedOverloadParameters and also appears in the preset. Edits
        /// here are picked up at the next rebuild, which happens when Source, Destination or Preset
        /// is set.
        /// </summary>
        public IDictionary<string, string> OverloadParameters
        {
            get
            {
                return m_OverloadParameters;
            }
        }
        
        /// <summary>
        /// Filled from "##name=value" lines of the current preset and cleared each time the preset
        /// is reparsed.
        /// </summary>
        public IDictionary<string, string> CustomPresetParameters
        {
            get
            {
                return m_CustomPresetParameters;
            }
        }

        public string Source
        {
            get
            {
                return m_Source;                
            }
            
            set
            {
                // The running check comes before the equality test, so even assigning the same
                // value throws while a transcode runs.
                CheckForTranscoding();
                if (m_Source != value)
                {
                    m_Source = value;
                    // OnPropertyChanged rebuilds Commandline for this name.
                    OnPropertyChanged("Source");
                }
            }
        }

        public string Destination
        {
            get
            {
                return m_Destination;
            }

            set
            {
                CheckForTranscoding();
                if (m_Destination != value)
                {
                    m_Destination = value;
                    OnPropertyChanged("Destination");
                }
            }
        }

        public string Preset
        {
            get
            {
                return m_Preset;
            }
            
            set
            {
                CheckForTranscoding();
                if (m_Preset != value)
                {
                    m_Preset = value;
                    // OnPropertyChanged rereads the preset file and then rebuilds Commandline.
                    OnPropertyChanged("Preset");
                }
            }
        }

        /// <summary>
        /// Taken from the preset's "defaultfilextension" custom parameter, or null when the preset
        /// lacks it.
        /// </summary>
        public string PresetDefaultFileExtension
        {
            get
            {
                return m_PresetDefaultFileExtension;
            }
            
            private set
            {
                CheckForTranscoding();
                if (m_PresetDefaultFileExtension != value)
                {
                    m_PresetDefaultFileExtension = value;
                    OnPropertyChanged("PresetDefaultFileExtension");
                }
            }
        }

        /// <summary>
        /// OnPropertyChanged has no case for this name, so assigning it directly does not rebuild
        /// Commandline until Source, Destination or Preset is next set.
        /// </summary>
        public FFMpegParamCollection PresetParameters
        {
            get
            {
                return m_PresetParameters;
            }

            set
            {
                if (m_PresetParameters != value)
                {
                    m_PresetParameters = value;
                    OnPropertyChanged("PresetParameters");
                }
            }
        }

        /// <summary>
        /// Passed verbatim to the process by Start. A value assigned here is replaced at the next
        /// rebuild.
        /// </summary>
        public string Commandline
        {
            get
            {
                return m_Commandline;
            }

            set
            {
                if (m_Commandline != value)
                {
                    m_Commandline = value;
                    OnPropertyChanged("Commandline");
                }
            }
        }

        /// <summary>
        /// On first read this runs "ffmpeg -codecs" synchronously while holding the instance lock.
        /// The caller blocks until that listing ends, and so does any concurrent Start, Stop or
        /// exit handling.
        /// </summary>
        public FFMpegCodecInfoCollection CodecInfos
        {
            get
            {
                lock (this) {
                    if (m_CodecInfos == null) {
                        InitSupportedCodecs ();
                    }

                    return m_CodecInfos;
                }
           }
        }
        
        /// <summary>
        /// Holds the lines captured since the last Start, which clears it. It is filled only while
        /// IsTextOutputEnabled is true.
        /// </summary>
        public string TextOutput
        {
            get
            {
                return m_TextOutput.ToString();
            }
        }

        public bool IsTextOutputEnabled
        {
            get
            {
                return m_IsTextOutputEnabled;
            }
            
            set
            {
                if (m_IsTextOutputEnabled != value)
                {
                    m_IsTextOutputEnabled = value;
                    OnPropertyChanged("IsTextOutputEnabled");
                }
            }
        }

        /// <summary>
        /// When set, Start opens this file in append mode, which also turns on output redirection.
        /// If the file cannot be opened, the transcode runs without a log.
        /// </summary>
        public string LogFilePath
        {
            get
            {
                return m_LogFilePath;
            }
            
            set
            {
                m_LogFilePath = value;
            }
        }

        /// <summary>
        /// Last error code if last transcoding stopped.
        /// </summary>
        public int LastErrorCode
        {
            // Reset to 0 by Start. Set to -1 when launching throws, and to the process exit code
            // by OnProcessExited.
            get
            {
                return m_LastErrorCode;
            }
            
            set
            {
                if (m_LastErrorCode != value)
                {
                    m_LastErrorCode = value;
                    OnPropertyChanged("LastErrorCode");
                }
            }
        }

        /// <summary>
        /// Set by Start from Process.Start's result and cleared only by OnProcessExited.
        /// </summary>
        public bool IsTranscoding
        {
            get
            {
                return m_IsTranscoding;
            }
        }

        /// <summary>
        /// Returns whether <see cref="Progress"/> is returning useful data.
        /// </summary>
        public bool IsProgressEnabled
        {
            get
            {
                return m_IsProgressEnabled;
            }
            
            set
            {
                CheckForTranscoding();
                if (m_IsProgressEnabled != value)
                {
                    m_IsProgressEnabled = value;
                    OnPropertyChanged("IsProgressEnabled");
                }
            }
        }

        /// <summary>
        /// Set true once DecodeProgress has read a total duration. It is set false again when a
        /// time past that duration is seen, so Progress is meaningful only while this is true.
        /// </summary>
        public bool HasProgress
        {
            get
            {
                return m_HasProgress;
            }
            
            set
            {
                if (m_HasProgress != value)
                {
                    m_HasProgress = value;
                    OnPropertyChanged("HasProgress");
                }
            }
        }

        /// <summary>
        /// A fraction from 0 to 1 of the total duration, updated from ffmpeg's "time=" output.
        /// </summary>
        public double Progress
        {
            get
            {
                return m_Progress;
            }
            
            private set
            {
                if (m_Progress != value)
                {
                    m_Progress = value;
                    OnPropertyChanged("Progress");
                }
            }
        }

        /// <summary>
        /// Read only at Start, where it decides CreateNoWindow.
        /// </summary>
        public bool IsWindowVisible
        {
            get
            {
                return m_IsWindowVisible;
            }
            
            set
            {
                if (m_IsWindowVisible != value)
                {
                    m_IsWindowVisible = value;
                    OnPropertyChanged("IsWindowVisible");
                }
            }
        }

        #endregion

        #region Public Methods
        
        /// <summary>
        /// Starts transcoding process.
        /// </summary>       
        public bool Start()
        {
            // Check for running transcode
            if (IsTranscoding)
            {
                // A second Start while running reports success without launching anything.
                return true;
            }

            // Reset and try to execute a transcoding process
            LastErrorCode = 0;
            // These resets happen before the lock, so they raise PropertyChanged even if the
            // launch later fails.
            HasProgress = false;
            Progress = 0;

            // Lock access during start sequence / read output
            lock (this)
            {
                // Prepare parameters
                m_TextOutput.Length = 0;
                m_Duration = TimeSpan.Zero;
                
                ProcessStartInfo info = null;
                try
                {
                    // UseShellExecute must be false for the redirection set below to be allowed.
                    info = new ProcessStartInfo(PathExecutable, Commandline);
                    info.UseShellExecute = false;
                    info.CreateNoWindow = !IsWindowVisible;
                    info.ErrorDialog = false;
					
					// We need the output for progress or text output or logging (monitoring)
                    info.RedirectStandardError = IsTextOutputEnabled || IsProgressEnabled || !string.IsNullOrEmpty(LogFilePath);
                    // Standard output is redirected together with standard error, and both streams
                    // feed the same line handler.
                    info.RedirectStandardOutput = info.RedirectStandardError;
                    
                    // Prepare process (conversion process is initiated on demand)
                    m_Process = new Process();
                    m_Process.StartInfo = info;
                    // Without this the Exited event, and so OnProcessExited, is never raised.
                    m_Process.EnableRaisingEvents = true;
                    m_Process.Exited += OnProcessExited;
                    if (info.RedirectStandardError)
                    {
                        m_Process.ErrorDataReceived += OnErrorDataReceived;
                        m_Process.OutputDataReceived += OnErrorDataReceived;
                    }

                    // Create log file on demand (use append mode)
                    if (!string.IsNullOrEmpty(LogFilePath))
                    {
                        try
                        {
                            // The log stays open across the run and is closed by OnProcessExited
                            // or Stop. AutoFlush keeps each line on disk as it arrives.
                            m_LogWriter = new StreamWriter(LogFilePath, true);
                            m_LogWriter.AutoFlush = true;
                        }
                        catch
                        {
                            // An unopenable log is dropped silently; the transcode still proceeds.
                            m_LogWriter = null;
                        }
                    }

                    // Conversion process initiated by the call of the process
                    m_IsTranscoding = m_Process.Start();
                    
                    // Begin reader
                    if (info.RedirectStandardError)
                    {
                        // The asynchronous readers may only begin after Process.Start, and only
                        // for streams that were redirected.
                        m_Process.BeginErrorReadLine();
                        m_Process.BeginOutputReadLine();
                    }
                }
                catch (Exception)
                {
                    // A launch failure is reported through the error code and a false return;
                    // m_IsTranscoding keeps its earlier false value.
                    LastErrorCode = -1;
                }
            }

            // Raised outside the lock so handlers can call back into this object.
            OnPropertyChanged("IsTranscoding");

            return IsTranscoding;
        }

        public bool Stop()
        {
            // Lock access
            Process process = null;
            // The process is read and killed under the lock so OnProcessExited cannot clear
            // m_Process halfway through.
            lock (this)
            {
                if (IsTranscoding)
                {
                    // Abort processing
                    try
                    {
                        process = m_Process;
                        if (process != null && !process.HasExited)
                        {
                            // Exceptions are swallowed, for example when the process ends between
                            // the HasExited check and Kill.
                            process.Kill();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    
                    // Close log
                    if (m_LogWriter != null)
                    {
                        // The writer is disposed here and set to null, so OnProcessExited skips
                        // closing it again.
                        m_LogWriter.Dispose();
                        m_LogWriter = null;
                    }
                }
            }
            
            // Wait for process exit (but we have to give asynchronous events the possibility to run)
            if (process == null)
            {
                // True when nothing was running.
                return true;
            }

            // The wait happens outside the lock, because OnProcessExited needs the lock to finish.
            // Returns false if the process has not exited within 2000 ms.
            return process.WaitForExit(2000);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Rebuilds derived state before notifying, so listeners see an up-to-date Commandline.
        /// Source and Destination rebuild only the argument string; Preset first rereads the preset
        /// file.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            // Analyze
            switch (propertyName) {
            case "Source":
            case "Destination":
                BuildCommandline();
                break;
            case "Preset":
                BuildPresetParameters();
                BuildCommandline();
                break;
            }
            
            // Notify
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread after exit. It takes the lock, so it cannot run in the
        /// middle of Start or Stop.
        /// </summary>
        private void OnProcessExited(object sender, EventArgs e)
        {
            // Lock access
            lock (this)
            {
                // Extract process exit code
                LastErrorCode = m_Process.ExitCode;

                // Unregister
                m_Process.Exited -= OnProcessExited;
                m_Process = null;
                m_IsTranscoding = false;

                if (m_LogWriter != null)
                {
                    m_LogWriter.Close();
                    m_LogWriter = null;
                }
            }

            OnPropertyChanged("IsTranscoding");
        }
        
        /// <summary>
        /// Shared by both redirected streams and called on reader threads. The null Data sent at
        /// end of stream is skipped, and any exception is swallowed so one bad line cannot stop the
        /// reading.
        /// </summary>
        private void OnErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                // Paranoia
                if (!string.IsNullOrEmpty(e.Data))
                {
                    // Progress
                    if (IsProgressEnabled)
                    {
                        DecodeProgress(e.Data);
                    }

                    // Log
                    if (m_LogWriter != null)
                    {
                        m_LogWriter.WriteLine(e.Data);
                    }

                    // Store
                    if (IsTextOutputEnabled)
                    {
                        m_TextOutput.AppendLine(e.Data);
                        OnPropertyChanged("TextOutput");
                    }
                }
            }
            catch
            {
                // Do nothing
            }
        }
        
        #endregion

        #region Private utility methods

        /// <summary>
        /// Uses CommonProgramFiles(x86), then CommonProgramFiles, else an empty string. With an
        /// empty string, Path.Combine leaves the subfolder as a relative path.
        /// </summary>
        private static string RootPath
        {
            get
            {
                string rootPath = Environment.GetEnvironmentVariable("CommonProgramFiles(x86)");
                if (string.IsNullOrEmpty(rootPath))
                {
                    rootPath = Environment.GetEnvironmentVariable("CommonProgramFiles");
                }

                return rootPath ?? string.Empty;
            }
        }

        /// <summary>False off Windows when the TranscodeServer install folder is missing.</summary>
        private static bool IsTranscodeServerFolder(string path)
        {
            // Returns true on any Windows NT platform without checking the folder. Elsewhere it is
            // true only if the directory exists.
            return Environment.OSVersion.Platform == PlatformID.Win32NT || Directory.Exists(path);
        }

        /// <summary>The full path of a program on the PATH (the name itself when none is found).</summary>
        private static string OnPath(string name)
        {
            // Checks each non-empty PATH entry in order and returns the first one that contains a
            // file with exactly this name.
            foreach (string dir in (Environment.GetEnvironmentVariable("PATH") ?? string.Empty).Split(Path.PathSeparator))
            {
                if (dir.Length > 0 && File.Exists(Path.Combine(dir, name)))
                {
                    return Path.Combine(dir, name);
                }
            }

            // With no match the bare name is returned, so Process.Start can still try its own
            // lookup.
            return name;
        }

        /// <summary>
        /// Guards the inputs of BuildCommandline and BuildPresetParameters so they cannot change
        /// while a process runs.
        /// </summary>
        private void CheckForTranscoding()
        {
            if (IsTranscoding)
            {
                throw new InvalidOperationException("Can't change parameter during transcode.");
            }
        }

        /// <summary>
        /// The collection is assigned before the listing runs, so a failed listing leaves it empty
        /// or partial and it is not tried again.
        /// </summary>
        private void InitSupportedCodecs()
        {
            // Initiate 
            m_CodecInfos = new FFMpegCodecInfoCollection();

            try
            {
                // Prepare codec listing
                ProcessStartInfo info = new ProcessStartInfo(PathExecutable, "-codecs");
                info.UseShellExecute = false;
                info.CreateNoWindow = true;
                info.ErrorDialog = false;
                info.RedirectStandardOutput = true;
                
                // Run process
                Process process = new Process();
                process.StartInfo = info;
                process.EnableRaisingEvents = true;
                if (process.Start())
                {
                    for (; ;)
                    {
                        // Read single output line
                        string outline = process.StandardOutput.ReadLine();
                        if (outline == null)
                        {
                            break;
                        }

                        // Decode
                        DecodeCodecLine(outline);
                    }

                    // Wait for process to end
                    process.WaitForExit();
                }
            }
            catch (Exception)
            {
                // Ignore
            }
        }

        /// <summary>
        /// A missing or unset folder yields an empty list, which is then cached like any other
        /// result.
        /// </summary>
        private static void InitPresets()
        {
            s_Presets = new List<string>();

            // Bail out
            if (string.IsNullOrEmpty(PathPresets) || !Directory.Exists(PathPresets))
            {
                return;
            }

            // Search for presets in folder
            try
            {
                DirectoryInfo directory = new DirectoryInfo(PathPresets);
                FileInfo[] supportedFiles = directory.GetFiles("*.ffpreset");
                foreach (FileInfo entry in supportedFiles)
                {
                    s_Presets.Add(entry.Name);
                }
            }
            catch
            {
                // Do nothing
            }
        }

        /// <summary>
        /// Reads the preset file line by line. Each line is trimmed, "##" lines become custom
        /// parameters, other "#" lines are skipped, and every remaining line becomes one
        /// FFMpegParam in file order. With no preset or no such file, PresetParameters becomes
        /// null.
        /// </summary>
        private void BuildPresetParameters()
        {
            FFMpegParamCollection result = null;

            // Clear
            CustomPresetParameters.Clear();

            // Parse preset
            if (!string.IsNullOrEmpty(Preset))
            {
                string path = Path.Combine(PathPresets, Preset);
                if (File.Exists(path))
                {
                    result = new FFMpegParamCollection();
                    using (TextReader reader = new StreamReader(path))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            string name;
                            string value;
                            
                            // Ignore empty lines
                            if (!string.IsNullOrEmpty(line))
                            {
                                // Strip whitespaces at front and end of line
                                line = line.Trim();
                                
                                // Decode custom parameter
                                if (line.StartsWith("##"))
                                {
                                    if (GetNameValue(line.Substring(2), out name, out value))
                                    {
                                        // Dictionary.Add throws on a repeated custom name, and the
                                        // exception leaves the Preset setter.
                                        CustomPresetParameters.Add(name, value);
                                    }
                                }
                                // Ignore comment lines
                                else if (!line.StartsWith("#"))
                                {
                                    // Regular arguments
                                    if (GetNameValue(line, out name, out value))
                                    {
                                        // File order is kept, because BuildCommandline emits
                                        // parameters in collection order.
                                        result.Add(new FFMpegParam(name, value));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Set preset properties
            this.PresetDefaultFileExtension = CustomPresetParameters.ContainsKey("defaultfilextension") ?
                CustomPresetParameters["defaultfilextension"] : null;
            // Assigning the result, even null, replaces any earlier parameters. The property
            // setter does not rebuild Commandline; OnPropertyChanged("Preset") does that next.
            this.PresetParameters = result;
        }

        /// <summary>
        /// Splits on every '='. Only the first two parts are used, each trimmed: "b = 800k" gives
        /// ("b", "800k"), "an" gives ("an", ""), and "a=b=c" gives ("a", "b"). Split always yields
        /// at least one part, so this returns true for every string.
        /// </summary>
        private bool GetNameValue(string text, out string name, out string value)
        {
            name = null;
            value = "";
            string[] parts = text.Split(new char [] {'='});

            if (parts.Length >= 1)
            {
                name = parts[0].Trim();
                if (parts.Length >= 2)
                {
                    value = parts[1].Trim();
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Quotes a value so that it is passed as a single process argument.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // Embedded double quotes are removed. Trailing backslashes are then doubled so they do
            // not escape the closing quote: C:\out\ becomes "C:\out\\". A null value becomes "".
            string text = (value ?? string.Empty).Replace("\"", string.Empty);
            int trailing = text.Length - text.TrimEnd('\\').Length;
            return "\"" + text + new string('\\', trailing) + "\"";
        }

        /// <summary>
        /// Example: Source in.ts, Destination out.mp4, preset lines b=800k and ar=48000, and
        /// overload ar=44100 give: -i "in.ts" -b 800k -ar "44100" -y "out.mp4". -y lets ffmpeg
        /// overwrite an existing destination.
        /// </summary>
        private void BuildCommandline()
        {
            StringBuilder text = new StringBuilder();
            text.AppendFormat("-i {0} ", QuoteArgument(Source));
            if (PresetParameters != null)
            {
                foreach (FFMpegParam parameter in PresetParameters)
                {
                    // See if the parameter shall be overloadable and if it actually is overloaded
                    if (FFMpeg.AllowedOverloadParameters.Contains(parameter.Name) &&
                        OverloadParameters.ContainsKey(parameter.Name))
                    {
                        // Overloaded values are quoted as single arguments.
                        text.AppendFormat("-{0} {1} ", parameter.Name, QuoteArgument(OverloadParameters[parameter.Name]));
                    }
                    else
                    {
                        // Preset values are inserted unquoted, as written in the file.
                        text.AppendFormat("-{0} {1} ", parameter.Name, parameter.Value);
                    }
                }
            }
            text.AppendFormat("-y ");
            text.AppendFormat("{0}", QuoteArgument(Destination));

            // Buildm commandline
            Commandline = text.ToString(); 
        }

        /// <summary>
        /// Works in two phases. Until a total duration is known, each line is searched only for the
        /// first hh:mm:ss.xx pattern. After that, each line's "time=" value is divided by the
        /// duration. Example: a duration of 00:10:00.00 (600 s) with time=150.00 gives Progress
        /// 0.25.
        /// </summary>
        private void DecodeProgress(string line)
        {
            Match match;

            // Total duration not known right now
            if (m_Duration.Ticks == 0)
            {
                // Try to extract duration information from process output
                if (m_RegexDuration == null)
                {
                    m_RegexDuration = new Regex("[0-9][0-9]:[0-9][0-9]:[0-9][0-9].[0-9][0-9]");
                }
                match = m_RegexDuration.Match(line);
                // A duration that parses to zero leaves m_Duration.Ticks at 0, so later lines keep
                // being searched for a duration.
                if (match.Success && TimeSpan.TryParse(match.Value, out m_Duration))
                {
                    HasProgress = true;
                }
                // The line that supplied the duration is not also read for a time.
                return;
            }
            
            // Extract curent "time" out of line
            const string keyword = "time=";
            int index = line.IndexOf(keyword);
            if (index >= 0)
            {
                // Strip keyword
                index += keyword.Length;
                if (index < line.Length)
                {
                    // Extract time by scanning for terminating space
                    int end = line.IndexOf(' ', index);
                    if (end >= 0)
                    {
                        string value = line.Substring(index, end - index);
                        double seconds;
                        TimeSpan time; // newer ffmpeg prints hh:mm:ss.xx
                        // A value containing a colon is parsed as a TimeSpan ("00:02:30.00" gives
                        // 150 s); otherwise it is parsed as plain seconds. Both use the invariant
                        // culture, so a '.' decimal point works under any locale.
                        if (value.IndexOf(':') > 0 ? TimeSpan.TryParse(value, CultureInfo.InvariantCulture, out time) && (seconds = time.TotalSeconds) >= 0
                                                   : double.TryParse(value, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out seconds))
                        {
                            double progress = seconds / m_Duration.TotalSeconds;
                            if (progress > 1)
                            {
                                // A time past the known duration marks progress as unreliable and
                                // leaves the last Progress value unchanged.
                                HasProgress = false;
                                return;
                            }

                            // Set new value
                            this.Progress = progress;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lines that do not match, such as headers, are ignored. A match yields the name,
        /// description, decoder and encoder flags and the type, where V, A and S map to Video,
        /// Audio and SubTitle and anything else to Unknown.
        /// </summary>
        private void DecodeCodecLine(string line)
        {
            Match match;

            // Format 
            if (m_RegexFormat == null)
            {
                // Matches a flag column of decoder, encoder and type letters followed by either of
                // two three-letter flag groups, then the codec name and the rest of the line as
                // the description.
                m_RegexFormat = new Regex(@"\s(?<Decoder>D|\s|\.)(?<Encoder>E|\s|\.)(?<Codec>A|V|S|D|T)((?<Band>S|\s) (?<Rendering>D|\s)(?<Truncation>T|\s)|[I.][L.][S.])\s+(?<Name>[a-zA-Z0-9_]+)\s+(?<Description>.*)", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
            }
            match = m_RegexFormat.Match(line);
            if (match.Success)
            {
                // Extract codec type
                FFMpegCodecType codecType = FFMpegCodecType.Unknown;
                string decoder = match.Groups["Decoder"].Value;
                string encoder = match.Groups["Encoder"].Value;
                string codec = match.Groups["Codec"].Value;
                if (codec == "V")
                {
                    codecType = FFMpegCodecType.Video;
                }
                else if (codec == "A")
                {
                    codecType = FFMpegCodecType.Audio;
                }
                else if (codec == "S")
                {
                    codecType = FFMpegCodecType.SubTitle;
                }

                // Add it
                m_CodecInfos.Add(new FFMpegCodecInfo(match.Groups["Name"].Value,
                    match.Groups["Description"].Value, decoder == "D", encoder == "E",
                    codecType));
            }
        }

        #endregion

        /// <summary>
        /// Names here have no leading dash, matching FFMpegParam.Name. The list is public and can
        /// be changed, which affects every instance at its next rebuild.
        /// </summary>
        public static IList<string> AllowedOverloadParameters = new List<string>
        {
            "ar",
            "ac",
            "ab",
            "s",
            "b",
            "bt",
            "maxrate",
            "bufsize",
            "r",
            "aspect"
        };

        #region Private fields

        /// <summary>
        /// Shared by every instance and filled once by InitPresets.
        /// </summary>
        private static List<string> s_Presets;
        private FFMpegParamCollection m_PresetParameters;
        private Dictionary<string, string> m_OverloadParameters = new Dictionary<string, string>();
        private Dictionary<string, string> m_CustomPresetParameters = new Dictionary<string, string>();
        private string m_Source;
        private string m_Destination;
        private string m_Preset;
        private string m_PresetDefaultFileExtension;
        private string m_Commandline;
        private Process m_Process;
        private bool m_IsTranscoding;
        private double m_Progress;
        private bool m_HasProgress;
        /// <summary>
        /// Progress decoding is on by default, so a plain Start redirects output even without
        /// logging or text capture.
        /// </summary>
        private bool m_IsProgressEnabled = true;
        private TimeSpan m_Duration;
        private Regex m_RegexDuration;
        private Regex m_RegexFormat;
        private int m_LastErrorCode;
        private bool m_IsTextOutputEnabled = false;
        private StringBuilder m_TextOutput = new StringBuilder();
        private string m_LogFilePath;
        private bool m_IsWindowVisible;
        private StreamWriter m_LogWriter;
        private FFMpegCodecInfoCollection m_CodecInfos;

        #endregion
    }

    #endregion

    #region FFMpegParam

    /// <summary>
    /// A preset argument: the name without its leading dash and its value, which may be empty.
    /// </summary>
    public class FFMpegParam : NamedObject<string>
    {
        public FFMpegParam(string name, string value)
            : base(name, value)
        {
        }
    }

    #endregion

    #region FFMpegParamCollection
    
    /// <summary>
    /// An ordered list of preset arguments, filled by BuildPresetParameters in file order.
    /// </summary>
    public class FFMpegParamCollection : NamedObjectList<string>
    {
        public FFMpegParamCollection()
        {
        }
    }
    
    #endregion
}
