using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Tmds.MDns
{
    /// <summary>
    /// Reads a DNS message (RFC 1035, with the mDNS use of RFC 6762) from a seekable stream that
    /// holds exactly that message, section by section: the header, then each question, then each
    /// record's header followed, if the caller wants it, by its data. Reading past the end of the
    /// message throws EndOfStreamException.
    /// </summary>
    class DnsMessageReader
    {
        readonly Stream stream;
        readonly long start;
        /// <summary>
        /// Where the data of the last record header read ends, or -1 before the first record.
        /// </summary>
        long recordDataEnd = -1;

        public DnsMessageReader(Stream stream)
        {
            this.stream = stream;
            start = stream.Position;
        }

        public Header ReadHeader()
        {
            Header header = new Header();
            ReadUInt16();   // ID, 0 in mDNS
            header.Flags = ReadUInt16();
            header.QuestionCount = ReadUInt16();
            header.AnswerCount = ReadUInt16();
            header.AuthorityCount = ReadUInt16();
            header.AdditionalCount = ReadUInt16();
            return header;
        }

        public Question ReadQuestion()
        {
            Question question = new Question();
            question.QName = ReadName();
            question.QType = (RecordType)ReadUInt16();
            // The top bit of the class is the mDNS unicast-response bit.
            question.QClass = (RecordClass)(ReadUInt16() & 0x7fff);
            return question;
        }

        /// <summary>
        /// Reads the header of the next record. Whatever the caller left unread of the previous
        /// record's data is passed over first, so records the caller doesn't want (PTR, TXT, ...)
        /// need no reading.
        /// </summary>
        public RecordHeader ReadRecordHeader()
        {
            if (recordDataEnd >= 0)
            {
                stream.Position = recordDataEnd;
            }
            RecordHeader header = new RecordHeader();
            header.Name = ReadName();
            header.Type = (RecordType)ReadUInt16();
            // The top bit of the class is the mDNS cache-flush bit.
            header.Class = (RecordClass)(ReadUInt16() & 0x7fff);
            header.Ttl = ((uint)ReadUInt16() << 16) | ReadUInt16();
            header.DataLength = ReadUInt16();
            recordDataEnd = stream.Position + header.DataLength;
            return header;
        }

        public IPAddress ReadARecord()
        {
            return new IPAddress(ReadBytes(4));
        }

        public SrvRecord ReadSrvRecord()
        {
            SrvRecord record = new SrvRecord();
            record.Priority = ReadUInt16();
            record.Weight = ReadUInt16();
            record.Port = ReadUInt16();
            record.Target = ReadName();
            return record;
        }

        /// <summary>
        /// Reads a name as a run of length-prefixed labels that ends with a zero length or with a
        /// compression pointer (two bytes, top bits 11, giving the offset of the rest of the name
        /// from the start of the message). After a pointer the stream continues after the first
        /// pointer.
        /// </summary>
        Name ReadName()
        {
            List<string> labels = new List<string>();
            long resume = -1;
            while (true)
            {
                byte len = ReadByte();
                if (len == 0)
                {
                    break;
                }
                if ((len & 0xc0) == 0xc0)
                {
                    long target = start + (((len & 0x3f) << 8) | ReadByte());
                    if (resume < 0)
                    {
                        resume = stream.Position;
                    }
                    stream.Position = target;
                    continue;
                }
                labels.Add(Encoding.UTF8.GetString(ReadBytes(len)));
            }
            if (resume >= 0)
            {
                stream.Position = resume;
            }
            return new Name(labels);
        }

        byte ReadByte()
        {
            int b = stream.ReadByte();
            if (b < 0)
            {
                throw new EndOfStreamException();
            }
            return (byte)b;
        }

        ushort ReadUInt16()
        {
            return (ushort)((ReadByte() << 8) | ReadByte());
        }

        byte[] ReadBytes(int count)
        {
            byte[] bytes = new byte[count];
            int read = 0;
            while (read < count)
            {
                int n = stream.Read(bytes, read, count - read);
                if (n == 0)
                {
                    throw new EndOfStreamException();
                }
                read += n;
            }
            return bytes;
        }
    }
}
