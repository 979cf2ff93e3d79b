using System;

namespace Valnorix.UsbDevice
{
    /// <summary>
    /// Stand-in for the WinUSB device wrapper (CreateFile + WinUsb_Initialize on the device path,
    /// WinUsb_WritePipe / WinUsb_ReadPipe on the bulk pipes). A write hands the request to the
    /// simulated charger at the path; a read takes the reply it prepared. A charger that left the
    /// bus fails every transfer.
    /// </summary>
    class WinUsbDevice
    {
        string devicePath = null;

        public bool InitializeDevice(string devicePathName)
        {
            if (UsbSimCharger.Find(devicePathName) == null)
            {
                return false;
            }
            devicePath = devicePathName;
            return true;
        }

        public void CloseDeviceHandle()
        {
            devicePath = null;
        }

        public bool WriteViaBulkTransfer(uint bytesToWrite, byte[] buffer, ref uint bytesWritten)
        {
            bytesWritten = 0;
            UsbSimCharger charger = UsbSimCharger.Find(devicePath);
            if (charger == null)
            {
                return false;
            }
            byte[] request = new byte[Math.Min(bytesToWrite, (uint)buffer.Length)];
            Array.Copy(buffer, request, request.Length);
            charger.Request(request);
            bytesWritten = (uint)request.Length;
            return true;
        }

        public bool ReadViaBulkTransfer(uint bytesToRead, byte[] buffer, ref uint bytesRead)
        {
            bytesRead = 0;
            UsbSimCharger charger = UsbSimCharger.Find(devicePath);
            if (charger == null)
            {
                return false;
            }
            bytesRead = (uint)charger.Reply(buffer, (int)Math.Min(bytesToRead, (uint)buffer.Length));
            return bytesRead > 0;
        }
    }
}
