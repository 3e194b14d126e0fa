// WELTETIX.BaseMedia types the folder's callers use and the first commit lacks: the item factory, reflection and
// translation helpers over the items' GUI properties, and the library's initialisation state.
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using WELTETIX.Translation;

namespace WELTETIX.BaseMedia
{
    /// <summary>
    /// Maps a MediaTypes value to its item class; the same three cases appear in TypeForMediaType,
    /// so a new media type needs an entry in both switches to stay consistent.
    /// </summary>
    public static class MediaItemFactory
    {
        public static IPMediaItem CreateMediaItem(MediaTypes type)
        {
            switch (type)
            {
                case MediaTypes.Audio: return new AudioItem();
                case MediaTypes.Video: return new VideoItem();
                case MediaTypes.Image: return new ImageItem();
            }
            // Any other value yields no item, so callers must check for null.
            return null;
        }

        public static Type TypeForMediaType(MediaTypes type)
        {
            switch (type)
            {
                case MediaTypes.Audio: return typeof(AudioItem);
                case MediaTypes.Video: return typeof(VideoItem);
                case MediaTypes.Image: return typeof(ImageItem);
            }
            // Other values fall back to the shared base class, so the property helpers below still
            // work and show only the base class's properties.
            return typeof(MediaItemBase);
        }

        public static PropertyDescriptorCollection GetItemProperties(MediaTypes type)
        {
            // The names come from GUIPropertyInfos, so the collection is limited to properties
            // carrying GUIPropertyAttribute.
            return GetItemProperties(type, HelperMediaItem.GUIPropertyNames(HelperMediaItem.GUIPropertyInfos(type)));
        }

        // The named properties (all when names is null), with their translated names and GUI read-only state.
        public static PropertyDescriptorCollection GetItemProperties(MediaTypes type, string[] names)
        {
            Type t = TypeForMediaType(type);
            // TypeDescriptor is used rather than plain reflection so each property arrives as a
            // PropertyDescriptor that MediaItemPropertyDescriptor can wrap; names.Contains is a
            // linear search for each property.
            var list = TypeDescriptor.GetProperties(t).Cast<PropertyDescriptor>()
                .Where(p => names == null || names.Contains(p.Name))
                .Select(p =>
                {
                    GUIPropertyAttribute gui = p.Attributes[typeof(GUIPropertyAttribute)] as GUIPropertyAttribute;
                    // The translation key joins class and property name, e.g. AudioItem.Title for
                    // Title on AudioItem; a property without GUIPropertyAttribute counts as
                    // writable.
                    return (PropertyDescriptor)new MediaItemPropertyDescriptor(p, Translator.Global.Localize(t.Name + "." + p.Name, LocalizeFailedMode.ReturnNameOnly), gui != null && gui.ReadOnly);
                });
            return new PropertyDescriptorCollection(list.ToArray());
        }
    }

    public static class HelperMediaItem
    {
        public static Array EnumGetValues(Type enumType) { return Enum.GetValues(enumType); }

        /// <summary>
        /// Enum.ToObject turns a boxed underlying number or an enum value into the enum type, so
        /// both forms reach the same translation lookup.
        /// </summary>
        public static string EnumTranslate(Type enumType, object value) { return TranslatorHelper.EnumGetValue(enumType, Enum.ToObject(enumType, value)); }

        public static PropertyInfo[] GUIPropertyInfos(MediaTypes type)
        {
            // Only public properties marked with GUIPropertyAttribute count, in the order
            // reflection returns them.
            return MediaItemFactory.TypeForMediaType(type).GetProperties().Where(p => p.IsDefined(typeof(GUIPropertyAttribute), true)).ToArray();
        }

        public static string[] GUIPropertyNames(PropertyInfo[] infos) { return infos.Select(p => p.Name).ToArray(); }
    }

    public static class BaseMedia
    {
        // The tag and thumbnail readers here (ffprobe/ffmpeg) need no per-process set-up.
        public static bool IsInitialized { get { return true; } }
    }
}
