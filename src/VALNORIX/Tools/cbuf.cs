using System;
using System.Text;

namespace VALNORIX.Tools
{
    /// <summary>
    /// Reads values out of a charger's reply buffer at a byte offset.
    /// </summary>
    public static class cbuf
    {
        public enum Endian
        {
            Little,
            Big
        }

        public static byte GetByte(byte[] buf, int offset)
        {
            return buf[offset];
        }

        /// <summary>
        /// Reads the two bytes at offset as an unsigned 16-bit value in the given byte order.
        /// </summary>
        public static ushort GetWord(byte[] buf, int offset, Endian endian)
        {
            if (endian == Endian.Little)
            {
                return (ushort)(buf[offset] | (buf[offset + 1] << 8));
            }
            return (ushort)((buf[offset] << 8) | buf[offset + 1]);
        }

        /// <summary>
        /// Reads an ASCII string that ends at the first zero byte, after max bytes, or at the end
        /// of the buffer, whichever comes first.
        /// </summary>
        public static string GetString(byte[] buf, int offset, int max)
        {
            int len = 0;
            while (len < max && offset + len < buf.Length && buf[offset + len] != 0)
            {
                len++;
            }
            return Encoding.ASCII.GetString(buf, offset, len);
        }

        /// <summary>
        /// Reads len bytes at offset as an ASCII string (a serial number or a name).
        /// </summary>
        public static string GetSerialStr(byte[] buf, int offset, int len)
        {
            return Encoding.ASCII.GetString(buf, offset, len);
        }

        /// <summary>
        /// Formats the 4-byte serial at offset as ProductInfo.SerialStr does: a printable first
        /// byte as a character followed by the other three bytes in hex, otherwise a space
        /// followed by the other three bytes in hex.
        /// </summary>
        public static string GetValnorixBatterySerialStr(byte[] buf, int offset)
        {
            if (buf[offset] >= 0x20 && buf[offset] <= 0x7e)
            {
                return String.Format("{0}{1:x2}{2:x2}{3:x2}", (char)buf[offset], buf[offset + 1], buf[offset + 2], buf[offset + 3]);
            }
            return String.Format(" {0:x2}{1:x2}{2:x2}", buf[offset + 1], buf[offset + 2], buf[offset + 3]);
        }
    }
}
