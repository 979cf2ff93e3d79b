/*
 * Declares numeric network error codes and an application exception that carries only a message.
 */
using System;
using System.Runtime.Serialization;

namespace BMS_B7
{
    public enum NetErr
    {
        non = 0,
        c_peerMax = 65535,
        c_detect = 70001,
        c_connect = 70002,
        c_write = 70003,
        c_read = 70004,
        c_packetSize = 70005,
        i_tryOver = 80001,
        i_err = 80002,
    }

    public class BmsException : ApplicationException
    {
        public BmsException(string msg):base(msg)
        {

        }

        #region 実装

        /// <summary>
        /// The serialization constructor lets the exception be rebuilt from SerializationInfo when
        /// it is deserialized.
        /// </summary>
        protected BmsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
