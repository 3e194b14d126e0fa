/*
 * Image source providers that each point at a zip archive in the application's startup folder;
 * when the startup path is empty, Source is left unset. The channel logo provider also passes ids
 * through a channel helper. When a registry value asks for it, that provider copies each logo it
 * reads into the user's local data folder. The device input provider also sets Format to a pattern
 * ending in .png.
 */
using System;
using System.IO;
using Microsoft.Win32;
using WELTETIX.Misc.IO;
using WELTETIX.Misc.Media;
using WELTETIX.WPFCore;

namespace TvApp
{
    public class DeviceImageSourceProvider : ZipImageSourceProvider
    {
        public DeviceImageSourceProvider()
        {
            string startDir = Application.StartupPath;
            if (!string.IsNullOrEmpty(startDir))
            {
                this.Source = Path.Combine(startDir, "Devices.zip");
            }
        }
    }

    public class RemoteControlImageSourceProvider : ZipImageSourceProvider
    {
        public RemoteControlImageSourceProvider()
        {
            string startDir = Application.StartupPath;
            if (!string.IsNullOrEmpty(startDir))
            {
                this.Source = Path.Combine(startDir, "RemoteControls.zip");
            }
        }
    }

    public class ChannelLogoImageSourceProvider : ZipImageSourceProvider
    {
        public ChannelLogoImageSourceProvider()
        {
            string startDir = Application.StartupPath;
            if (!string.IsNullOrEmpty(startDir))
            {
                this.Source = Path.Combine(startDir, "ChannelLogos.zip");
            }

            this.GetInputStream += new GetInputStreamHandler(OnGetInputStream);
        }

        /// <summary>
        /// Only the presence of the SaveChannelLogos value counts, not its content. An existing
        /// file is never overwritten, so each logo is saved once; otherwise the stream is copied
        /// byte by byte from its current position to its end.
        /// </summary>
        protected void OnGetInputStream(string name, Stream stream)
        {
            // check whether the user wants to save all loaded ChannelLogos
            RegistryKey saveLogos = Registry.CurrentUser.OpenSubKey(WELTETIX.Misc.IO.RegPath.TVCV6);
            if (saveLogos != null && saveLogos.GetValue("SaveChannelLogos") != null)
            {
                string directory = Path.Combine(Application.LocalUserDataPath, "ChannelLogos");
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                string filename = Path.Combine(directory, name);

                if (!File.Exists(filename))
                {
                    // write out file
                    using (FileStream outFile = new FileStream(filename, FileMode.Create))
                    {
                        int b;
                        while ((b = stream.ReadByte()) != -1)
                        {
                            outFile.WriteByte((byte)b);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Channel logo ids go through the channel helper's validation in place of the base
        /// formatting.
        /// </summary>
        protected override string FormatId(string id)
        {
           return WELTETIX.TV.Helper.ChannelHelper.ValidateChannelLogoZipId(id);
        }
    }

    public class FlagImageSourceProvider : ZipImageSourceProvider
    {
        public FlagImageSourceProvider()
        {
            string startDir = Application.StartupPath;
            if (!string.IsNullOrEmpty(startDir))
            {
                this.Source = Path.Combine(startDir, "Flags.zip");
            }
        }
    }

    public class DeviceInputImageSourceProvider : ZipImageSourceProvider
    {
        public DeviceInputImageSourceProvider()
        {
            string startDir = Application.StartupPath;
            if (!string.IsNullOrEmpty(startDir))
            {
                this.Source = Path.Combine(startDir, "Inputs.zip");
            }

            this.Format = "{0}.png";
        }
    }
}
