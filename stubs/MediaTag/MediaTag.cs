// Stands in for the MediaTag tag library (ID3, ASF, MP4, Ogg, FLAC, Exif tags): reads a file's tags and cover
// picture through Debian's ffprobe/ffmpeg and writes tags by remuxing the file with ffmpeg.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using WELTETIX.Misc.DirectShow.TBone;

namespace WELTETIX.Misc.DirectShow
{
    public class MediaTag
    {
        public enum Types { Mp3, MediaServer, Mp4, OggVorbis, Flac, Exif }
        [Flags] public enum Flags { Clear = 0 }
        public enum Tags
        {
            Album, AlbumArtist, Artist, BeatsPerMinute, Composer, Comment, ContainerIndex, ContainerCount, CreationDate, CreationYear,
            Genre, Grouping, Hash, MediaRating, PictureRotation, SubContainerIndex, SubContainerCount, Title, ThumbnailImage, FrontCoverPicture
        }

        static readonly Dictionary<Tags, string> Keys = new Dictionary<Tags, string> {
            { Tags.Album, "album" }, { Tags.AlbumArtist, "album_artist" }, { Tags.Artist, "artist" }, { Tags.BeatsPerMinute, "TBPM" },
            { Tags.Composer, "composer" }, { Tags.Comment, "comment" }, { Tags.CreationDate, "creation_time" }, { Tags.CreationYear, "date" },
            { Tags.Genre, "genre" }, { Tags.Grouping, "grouping" }, { Tags.Title, "title" } };

        readonly Dictionary<Tags, object> m_Values = new Dictionary<Tags, object>();

        public static MediaTag CreateInstance(Types type) { return new MediaTag(); }

        public static Types TypeFromFilename(string path)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".wma": case ".wmv": case ".asf": return Types.MediaServer;
                case ".m4a": case ".mp4": return Types.Mp4;
                case ".ogg": return Types.OggVorbis;
                case ".flac": return Types.Flac;
                case ".jpg": case ".jpeg": return Types.Exif;
            }
            return Types.Mp3;
        }

        public Tags[] SupportedTags { get { return Keys.Keys.Concat(new[] { Tags.ContainerIndex, Tags.ContainerCount, Tags.SubContainerIndex, Tags.SubContainerCount, Tags.PictureRotation, Tags.ThumbnailImage, Tags.FrontCoverPicture }).ToArray(); } }
        public object GetTag(Tags tag) { object v; return m_Values.TryGetValue(tag, out v) ? v : null; }
        public void SetTag(Tags tag, object value) { m_Values[tag] = value; }

        public void ReadFromFile(string path, Flags flags)
        {
            m_Values.Clear();
            Dictionary<string, string> info = FFProbe.Probe(path);
            foreach (KeyValuePair<Tags, string> k in Keys)
            {
                string v = FFProbe.Get(info, "format.tags." + k.Value);
                if (v.Length > 0)
                    m_Values[k.Key] = k.Key == Tags.CreationYear ? (object)(v.Length >= 4 ? v.Substring(0, 4) : v) : v;
            }
            Pair(FFProbe.Get(info, "format.tags.track"), Tags.ContainerIndex, Tags.ContainerCount);
            Pair(FFProbe.Get(info, "format.tags.disc"), Tags.SubContainerIndex, Tags.SubContainerCount);
            if (FFProbe.Get(info, "streams.stream.0.tags.rotate").Length > 0)
                m_Values[Tags.PictureRotation] = FFProbe.Num(info, "streams.stream.0.tags.rotate");
            int n = (int)FFProbe.Num(info, "format.nb_streams");
            for (int i = 0; i < n; i++)
                if (FFProbe.Get(info, "streams.stream." + i + ".disposition.attached_pic") == "1")
                    m_Values[Tags.FrontCoverPicture] = m_Values[Tags.ThumbnailImage] = Cover(path, i);
        }

        void Pair(string value, Tags index, Tags count)
        {
            string[] p = value.Split('/');
            int v;
            if (int.TryParse(p[0], out v)) m_Values[index] = v;
            if (p.Length > 1 && int.TryParse(p[1], out v)) m_Values[count] = v;
        }

        static Bitmap Cover(string path, int stream)
        {
            string png = Path.Combine(Path.GetTempPath(), "mediatag-" + Guid.NewGuid().ToString("N") + ".png"), o;
            try
            {
                FFProbe.Run("ffmpeg", "-v error -i " + FFProbe.Quote(path) + " -map 0:" + stream + " -frames:v 1 -y " + FFProbe.Quote(png), out o);
                if (!File.Exists(png))
                    return null;
                using (Bitmap b = new Bitmap(png))
                    return new Bitmap(b);
            }
            finally { File.Delete(png); }
        }

        public void WriteToFile(string path, Flags flags)
        {
            string tmp = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), ".tag-" + Guid.NewGuid().ToString("N") + Path.GetExtension(path)), o;
            System.Text.StringBuilder a = new System.Text.StringBuilder("-v error -i " + FFProbe.Quote(path) + " -map 0 -c copy");
            foreach (KeyValuePair<Tags, object> v in m_Values)
                if (Keys.ContainsKey(v.Key))
                    a.Append(" -metadata ").Append(Keys[v.Key]).Append('=').Append(FFProbe.Quote(Convert.ToString(v.Value, System.Globalization.CultureInfo.InvariantCulture)));
            if (FFProbe.Run("ffmpeg", a.Append(" -y ").Append(FFProbe.Quote(tmp)).ToString(), out o) != 0)
            {
                File.Delete(tmp);
                throw new IOException("cannot write the tags of " + path);
            }
            File.Copy(tmp, path, true);
            File.Delete(tmp);
        }
    }
}
