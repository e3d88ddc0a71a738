/*
 * Holds the outcome of a handshake: link type, protocol serial, protocol version byte and custom
 * serial. They are plain properties with no change notification, so a bound view does not refresh
 * when they are set.
 */
using LorlaTec.Abstract;

namespace LorlaTec.Model
{
    /// <summary>
    /// 握手结果
    /// </summary>
    public class HandShakeResult
    {
        private CommunicationLinkType linkType = CommunicationLinkType.RS232;

        public CommunicationLinkType LinkType
        {
            get { return linkType; }
            set { linkType = value; }
        }

        private int protocolSerial = 2;

        public int ProtocolSerial
        {
            get { return protocolSerial; }
            set { protocolSerial = value; }
        }

        private byte protocolVersion = 0x0B;

        public byte ProtocolVersion
        {
            get { return protocolVersion; }
            set { protocolVersion = value; }
        }

        private int customSerial;

        public int CustomSerial
        {
            get { return customSerial; }
            set { customSerial = value; }
        }

        /// <summary>
        /// Leaves every property at its field default: RS232, 2, 0x0B and 0.
        /// </summary>
        public HandShakeResult()
        {

        }

        /// <summary>
        /// Overwrites all four defaults through the setters, which store the values unchecked.
        /// </summary>
        public HandShakeResult(CommunicationLinkType linkType, int protocolSerial, byte protocolVersion, int customSerial)
        {
            LinkType = linkType;
            ProtocolSerial = protocolSerial;
            ProtocolVersion = protocolVersion;
            CustomSerial = customSerial;
        }      
    }
}
