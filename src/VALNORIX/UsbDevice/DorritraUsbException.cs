/*
 * Exception type derived from ApplicationException whose constructors pass their message, inner
 * exception or serialization data straight to the base class.
 */
using System;
using System.Runtime.Serialization;

namespace VALNORIX.UsbDevice
{
    public class DorritraUsbException : ApplicationException
    {
        #region constructors

        public DorritraUsbException()
        {
        }

        public DorritraUsbException(String msg) : base(msg)
        {
        }

        /// <summary>
        /// Serialization constructor, used when the exception is rebuilt from serialized data.
        /// </summary>
        protected DorritraUsbException(
            SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public DorritraUsbException(String msg, Exception innerExp)
            : base(msg, innerExp)
        {
        }

        #endregion constructors
    }
}
