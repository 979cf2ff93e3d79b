/*
 * Exception type derived from ApplicationException; each constructor passes its arguments
 * unchanged to the base.
 */
using System;
using System.Runtime.Serialization;

namespace Valnorix.UsbDevice
{
    public class DorritraUsbException : ApplicationException
    {
        public DorritraUsbException() : base() { }
        public DorritraUsbException(string msg) : base(msg) { }
        /// <summary>
        /// Used to rebuild a serialized instance; it restores no fields beyond the base's.
        /// </summary>
        protected DorritraUsbException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        public DorritraUsbException(string msg, Exception innerExp) : base(msg, innerExp) { }
    }
}
