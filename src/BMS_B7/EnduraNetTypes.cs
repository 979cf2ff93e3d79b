using System;
using System.Runtime.Serialization;

namespace BMS_B7
{
    /// <summary>
    /// Command codes of the network charger protocol (byte 0 of every request).
    /// </summary>
    public enum Command : byte
    {
        ChargerInfoRead = 0x01,
        NetworkInfoRead = 0x02,
        NetworkInfoWrite = 0x03,
        WifiInfoRead = 0x04,
        WifiInfoWrite = 0x05,
        ChargerNameWrite = 0x06,
        TimezoneWrite = 0x07,
        DaytimeWrite = 0x08,
        SelectChannel = 0x10,
        ChannelStatusRead = 0x11,
        BatteryDataReq = 0x12,
        BatteryDataRead = 0x13,
        LogHeaderRead = 0x14,
        LogRecRead = 0x15,
        BmsStartWrite = 0x16,
    }

    /// <summary>
    /// Battery data type in the log header: 0 nothing, 1 digital, 2 map.
    /// </summary>
    public enum BtType
    {
        VmtNone = 0,
        VmtIbat = 1,
        VmtSbat = 2,
    }

    /// <summary>
    /// Stored BMS log of a channel; the log values are those ChannelInfo.IsGraphExist accepts.
    /// </summary>
    public enum _BmsStat
    {
        None = 0,
        Chg = 0x40,
        DisChg = 0x80,
    }

    /// <summary>
    /// Failure of a network charger session; carries only a message.
    /// </summary>
    public class EnduraNetException : ApplicationException
    {
        public EnduraNetException(string msg) : base(msg)
        {
        }

        protected EnduraNetException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
