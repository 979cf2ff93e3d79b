/*
 * Declares DNS record type and class codes, plus plain structs for an SRV record, a question and a
 * resource record header that mirror the DNS message fields.
 */
using System;

namespace Tmds.MDns
{
    enum RecordType
    {
        A = 1,
        PTR = 12,
        TXT = 16,
        AAAA = 28,
        SRV = 33,

        /// <summary>
        /// 255 is the DNS code for a query matching any type.
        /// </summary>
        All = 255
    }

    enum RecordClass
    {
        Internet = 1,

        All = 255
    }

    struct SrvRecord
    {
        public ushort Priority;
        public ushort Weight;
        public ushort Port;
        public Name Target;
    }

    struct Question
    {
        public Name QName;
        public RecordType QType;
        public RecordClass QClass;
    }

    struct RecordHeader
    {
        public Name Name;
        public RecordType Type;
        public RecordClass Class;
        /// <summary>
        /// The TTL is in seconds; DataLength is the byte length of the record data that follows.
        /// </summary>
        public uint Ttl;
        public ushort DataLength;
    }
}
