using System;
using Valnorix.UsbDevice;
using BMS_B7.Properties;

namespace VALNORIX.UsbDevice
{
    /// <summary>
    /// One command connection to a charger on USB, through VALNORIXProf.
    ///
    /// Request, written to pipe 4:
    ///   [0] command  [1] 0x00 read / 0x01 write  [2] address high  [3] address low
    ///   [4] length (read: data bytes wanted, write: data bytes sent)  [5..] data (write only)
    /// Reply, read from pipe 5 (the charger answers every request, writes too):
    ///   [0] command  [1] result (0 done, otherwise the charger's error code)
    ///   [2] address high  [3] address low  [4..] data (read with result 0: length bytes)
    ///
    /// A transfer that moves too few bytes is repeated up to WrRetry / RdRetry more times, then
    /// ErrUsbCommWrite / ErrUsbCommRead is thrown. A reply that does not echo the request, or has a
    /// non-zero result, repeats the whole command up to CmdRdRetry / CmdWrRetry more times; then a
    /// non-zero result throws ErrUsbCommReadResult / ErrUsbCommWriteResult and a reply that never
    /// matched throws ErrUsbCommRetryOver. CommandResut is -1 after a failed transfer or a
    /// mismatched reply, otherwise the charger's result for the last command.
    /// </summary>
    public class EnduraUsb
    {
        const byte PipeOut = 4;
        const byte PipeIn = 5;
        const byte DirRead = 0x00;
        const byte DirWrite = 0x01;

        public int RdRetry;
        public int WrRetry;
        public int CmdRdRetry;
        public int CmdWrRetry;
        public int Index;
        public int CommandResut;

        int hUsb = VALNORIXProf.INVALID_HANDLE_VALUE;
        int hPipeOut = VALNORIXProf.INVALID_HANDLE_VALUE;
        int hPipeIn = VALNORIXProf.INVALID_HANDLE_VALUE;

        public void Open(int index)
        {
            Index = index;
            hUsb = VALNORIXProf.OpenMask(0, 0, 0, 0, 0, 0, index);
            if (hUsb == VALNORIXProf.INVALID_HANDLE_VALUE)
            {
                throw new DorritraUsbException(Resources.ErrConnectError);
            }
            hPipeOut = VALNORIXProf.OpenPipe(hUsb, 0, PipeOut);
            if (hPipeOut == VALNORIXProf.INVALID_HANDLE_VALUE)
            {
                throw new DorritraUsbException(Resources.ErrUsbConnectPipe4);
            }
            hPipeIn = VALNORIXProf.OpenPipe(hUsb, 0, PipeIn);
            if (hPipeIn == VALNORIXProf.INVALID_HANDLE_VALUE)
            {
                throw new DorritraUsbException(Resources.ErrUsbConnectPipe5);
            }
        }

        public void Close()
        {
            if (hUsb != VALNORIXProf.INVALID_HANDLE_VALUE)
            {
                VALNORIXProf.Close(hUsb);
            }
            hUsb = VALNORIXProf.INVALID_HANDLE_VALUE;
            hPipeOut = VALNORIXProf.INVALID_HANDLE_VALUE;
            hPipeIn = VALNORIXProf.INVALID_HANDLE_VALUE;
        }

        public byte[] ReadCmd(byte cmd, byte addrH, byte addrL, int length)
        {
            return Command(cmd, DirRead, addrH, addrL, length, new byte[0], CmdRdRetry, Resources.ErrUsbCommReadResult);
        }

        public void WriteCmd(byte cmd, byte addrH, byte addrL, byte[] data)
        {
            Command(cmd, DirWrite, addrH, addrL, data.Length, data, CmdWrRetry, Resources.ErrUsbCommWriteResult);
        }

        byte[] Command(byte cmd, byte dir, byte addrH, byte addrL, int length, byte[] data, int cmdRetry, string resultError)
        {
            byte[] req = new byte[5 + data.Length];
            req[0] = cmd;
            req[1] = dir;
            req[2] = addrH;
            req[3] = addrL;
            req[4] = (byte)length;
            Array.Copy(data, 0, req, 5, data.Length);
            byte[] reply = new byte[4 + ((dir == DirRead) ? length : 0)];

            for (int i = 0; i <= cmdRetry; i++)
            {
                uint n = 0;
                for (int retry = 0; VALNORIXProf.WriteFile(hPipeOut, req, (uint)req.Length, ref n, 0) != req.Length; retry++)
                {
                    if (retry >= WrRetry)
                    {
                        CommandResut = -1;
                        throw new DorritraUsbException(Resources.ErrUsbCommWrite);
                    }
                }
                for (int retry = 0; VALNORIXProf.ReadFile(hPipeIn, reply, (uint)reply.Length, ref n, 0) < 4; retry++)
                {
                    if (retry >= RdRetry)
                    {
                        CommandResut = -1;
                        throw new DorritraUsbException(Resources.ErrUsbCommRead);
                    }
                }

                if (reply[0] != cmd || reply[2] != addrH || reply[3] != addrL || (reply[1] == 0 && n != reply.Length))
                {
                    CommandResut = -1;
                    continue;
                }
                CommandResut = reply[1];
                if (CommandResut == 0)
                {
                    return reply;
                }
            }

            if (CommandResut < 0)
            {
                throw new DorritraUsbException(Resources.ErrUsbCommRetryOver);
            }
            throw new DorritraUsbException(resultError);
        }
    }
}
