// Stands in for the TBone media engine COM coclass MediaImporterClass (Mono cannot activate COM): reads a file's
// media types and duration and makes thumbnails by handing on to Debian's ffprobe/ffmpeg.
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace WELTETIX.Misc.DirectShow.TBone
{
    public class MediaImporterClass : MediaImporter
    {
        public void GetMediaInfo(string pszMediaFile, AMMediaType pmtMajor, ref long pPlaybackDuration, ref IAMStreamSelect ppEnumSubStreams, ref IParameters ppDrmParams)
        {
            var info = FFProbe.Probe(pszMediaFile);
            pPlaybackDuration = FFProbe.Duration(info);
            if (FFProbe.IsImage(info))
            {
                AMMediaType t = FFProbe.StreamType(info, 0, MediaType.Image);
                pmtMajor.majortype = t.majortype; pmtMajor.subtype = t.subtype; pmtMajor.formattype = t.formattype;
                pmtMajor.cbFormat = t.cbFormat; pmtMajor.pbFormat = t.pbFormat;
                return;
            }
            pmtMajor.majortype = MediaType.Stream;
            pmtMajor.subtype = FFProbe.ContainerSubtype(info);
            pmtMajor.formattype = MediaFormatType.None;
            ppEnumSubStreams = new StreamSelect(info);
        }

        public IStream OpenStream(string pszMediaFile) { throw new COMException("OpenStream", unchecked((int)0x80004001)); }

        // A frame a tenth into the file, uWidth wide (uHeight high, or keeping the aspect when 0), as an HBITMAP.
        public IntPtr GetThumbnail(string pszMediaFile, uint uWidth, uint uHeight)
        {
            double seconds = FFProbe.Duration(FFProbe.Probe(pszMediaFile)) / 1e8;
            string png = Path.Combine(Path.GetTempPath(), "tbone-" + Guid.NewGuid().ToString("N") + ".png");
            try
            {
                string o;
                string scale = uWidth == 0 ? "" : " -vf scale=" + uWidth + ":" + (uHeight == 0 ? "-2" : uHeight.ToString());
                FFProbe.Run("ffmpeg", "-v error -ss " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture) + " -i " + FFProbe.Quote(pszMediaFile) + " -frames:v 1" + scale + " -y " + FFProbe.Quote(png), out o);
                if (!File.Exists(png))
                    throw new COMException("no frame in " + pszMediaFile, FFProbe.VFW_E_UNKNOWN_FILE_TYPE);
                using (Bitmap bmp = new Bitmap(png))
                    return bmp.GetHbitmap();
            }
            finally
            {
                File.Delete(png);
            }
        }
    }
}
