using System;

namespace Tmds.MDns
{
    /// <summary>
    /// The fixed 12-byte header at the start of a DNS message (RFC 1035, 4.1.1).
    /// </summary>
    class Header
    {
        /// <summary>
        /// Flags is the 16-bit word after the ID: QR, Opcode, AA, TC, RD, RA, Z and RCODE.
        /// </summary>
        public ushort Flags;
        public ushort QuestionCount;
        public ushort AnswerCount;
        public ushort AuthorityCount;
        public ushort AdditionalCount;

        /// <summary>
        /// The QR bit: set in a response, clear in a query.
        /// </summary>
        public bool IsResponse
        {
            get { return (Flags & 0x8000) != 0; }
        }

        /// <summary>
        /// RCODE (the low four bits) is 0.
        /// </summary>
        public bool IsNoError
        {
            get { return (Flags & 0x000f) == 0; }
        }
    }
}
