/*
 * Presents every channel of one channel type as a smart channel list. It gets a negative id
 * derived from the type and a fixed localized name that cannot be renamed.
 */
using System.ComponentModel;
using WELTETIX.Translation;
using WELTETIX.TV.Channels;

namespace TvApp
{
    public class AllChannelsList : AppSmartChannelList
    {
        public AllChannelsList(IChannelManager channelManager, ChannelType channelType)
            : base(channelManager)
        {
            m_ChannelType = channelType;
        }

        public override int Id
        {
            get
            {
                // The id is the type's numeric value negated, so a type with value 2 gives -2 and
                // a type with value 0 gives 0.
                return -((int)m_ChannelType);
            }
        }

        public override string DisplayName
        {
            get
            {
                // The key is built from the enum member name, so a member named X looks up
                // "TV.AllChannelsX".
                return Translator.Global.Localize("TV.AllChannels" + System.Enum.GetName(typeof(ChannelType), Type));
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        public override ChannelType Type
        {
            get
            {
                return this.m_ChannelType;
            }
        }

        private ChannelType m_ChannelType;
    }
}
