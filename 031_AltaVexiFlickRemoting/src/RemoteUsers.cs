/*
 * Defines user data for the remoting layer. UserDataKeys names the string keys stored in a
 * RemoteUser's Data dictionary. RemoteUser holds an id plus that dictionary, which starts as a
 * DataDictionary. DataDictionary exists so the dictionary can be serialized and deserialized as
 * its own type. RemoteUserCollection adds lookup by id to a list of users.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace WELTETIX.TV.Remoting
{
    public class UserDataKeys
    {
        public const string UserName = "DisplayName";
        public const string EnabledLocal = "EnabledLocal";
        public const string EnabledInternet = "EnabledInternet";
        public const string LastLogin = "LastLogin";
        public const string Language = "Language";
        public const string ChannelList = "ChannelList";
        public const string ProfileLocal = "ProfileLocal";
        public const string ProfileInternet = "ProfileInternet";
        public const string AspectRatio = "AspectRatio";
        public const string KeyPIN = "PinCode";
        public const string KeyPINAskOnceLocal = "PinAskOnceLocal";
        public const string KeyPINAskOnceInternet = "PinAskOnceInternet";
        public const string DefaultUserName = "MyPhone";
        public const string DefaultAspectRatio = "16:9";
        public const string DefaultProfileLocal = "iPhone.H264(480x320_700kb).stream.ffpreset";
        public const string DefaultProfileInternet = "iPhone.H264(320x240_150kb).stream.ffpreset";
    }
    [Serializable]
    public class RemoteUser : IRemoteUser
    {
        #region IRemoteUser Members

        public string Id
        {
            get;
            set;
        }

        /// <summary>
        /// The designer serializes the dictionary's contents, not the reference.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public IDictionary<string, object> Data
        {
            get { return m_Data; }
            set { m_Data = value; }
        }
        /// <summary>
        /// This starts non-null, so Data returns null only if the setter assigns null.
        /// </summary>
        private IDictionary<string, object> m_Data = new DataDictionary();
        #endregion

    }


    [Serializable]
    public class DataDictionary : Dictionary<string, object>
    {
        /// <summary>
        /// Dictionary implements ISerializable, so a derived type needs this constructor to
        /// deserialize.
        /// </summary>
        protected DataDictionary(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public DataDictionary() { }
    }


    [Serializable]
    public class RemoteUserCollection : List<IRemoteUser>
    {
        /// <summary>
        /// This is a linear search using string equality. It returns the first match, so duplicate
        /// ids hide later users, and a null id matches a user whose Id is null.
        /// </summary>
        public IRemoteUser GetRemoteUserFromId(string id)
        {
            foreach (IRemoteUser user in this)
            {
                if (user.Id == id)
                    return user;
            }
            // This is reached on an empty collection or when no user matches.
            return null;
        }
    }
}
