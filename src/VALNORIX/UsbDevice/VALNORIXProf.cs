/*
 * Maps integer handles onto WinUsbDevice objects for devices found through the Windows SetupAPI
 * under one interface GUID. OpenMask gets the device path for an enumeration index from
 * GetDevicePathName, then finds or adds its entry in myDevs and initialises that device. OpenPipe,
 * ReadFile, WriteFile and Close all index myDevs with the handle they receive. The read and write
 * calls report the bytes transferred and turn any exception into a count of 0.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Valnorix.UsbDevice
{
    /// <summary>
    /// Bridges handle-style calls to WinUsbDevice objects. A "handle" is the device's position in
    /// myDevs, which keeps the order the paths were first opened in.
    /// </summary>
    static class VALNORIXProf
    {
        public const string WINUSB_ENDURA_GUID_STRING = "{CA9DBD5C-7087-4560-8C29-7700D246519C}";
        public const int INVALID_HANDLE_VALUE = -1;
        public const int MAXUSBDEVICE = 128;

        static List<KeyValuePair<String, WinUsbDevice>> myDevs = new List<KeyValuePair<String, WinUsbDevice>>();
        /// <summary>
        /// Returns the device path of the index-th present interface of pGuid, or null when the
        /// device list can't be created or no interface exists at that index. It makes the usual
        /// two calls to SetupDiGetDeviceInterfaceDetail, where the first only yields the needed
        /// buffer size.
        /// </summary>
        static string GetDevicePathName(Guid pGuid, int index)
        {
            bool result = false;
            int requiredSize = 0;
            IntPtr ptrDetailData = IntPtr.Zero;
            IntPtr hDevInfo;
            hDevInfo = IntPtr.Zero;
            DeviceManagement.SP_DEVICE_INTERFACE_DATA deviceInterfaceData;
            deviceInterfaceData = new DeviceManagement.SP_DEVICE_INTERFACE_DATA();
            try
            {
                hDevInfo = DeviceManagement.SetupDiGetClassDevs(ref pGuid, IntPtr.Zero, IntPtr.Zero, (uint)(DeviceManagement.DIGCF.PRESENT | DeviceManagement.DIGCF.DEVICEINTERFACE));

                if (hDevInfo == new IntPtr(INVALID_HANDLE_VALUE))
                {
                    return null;
                }

                deviceInterfaceData.cbSize = Marshal.SizeOf(deviceInterfaceData);
                result = DeviceManagement.SetupDiEnumDeviceInterfaces(hDevInfo, IntPtr.Zero, ref pGuid, index, ref deviceInterfaceData);
                if (!result)
                {
                    DeviceManagement.SetupDiDestroyDeviceInfoList(hDevInfo);
                    return null;
                }

                result = DeviceManagement.SetupDiGetDeviceInterfaceDetail(hDevInfo, ref deviceInterfaceData, IntPtr.Zero, 0, ref requiredSize, IntPtr.Zero);
                ptrDetailData = Marshal.AllocHGlobal(requiredSize);

                // Let's get ready for the prime time of actually calling the API call 
                if (IntPtr.Size == 8)
                {
                    // On 64-bit processes the structure's size is 8 because of alignment, whatever
                    // the character size.
                    Marshal.WriteInt32(ptrDetailData, 8);
                }
                else
                {
                    //Write the size of the SP_DEVICE_INTERFACE_DETAIL_DATA structure, not the size of the structure
                    Marshal.WriteInt32(ptrDetailData, 4 + Marshal.SystemDefaultCharSize);
                }

                result = DeviceManagement.SetupDiGetDeviceInterfaceDetail(hDevInfo, ref deviceInterfaceData, ptrDetailData, requiredSize, ref requiredSize, IntPtr.Zero);

                String devicePathName;
                // The path string starts right after the four-byte cbSize field.
                IntPtr pDevicePathName = new IntPtr(ptrDetailData.ToInt64() + 4);
                devicePathName = Marshal.PtrToStringAuto(pDevicePathName);

                Marshal.FreeHGlobal(ptrDetailData);
                DeviceManagement.SetupDiDestroyDeviceInfoList(hDevInfo);

                return devicePathName;

            }
            catch
            {
                throw;
            }

        }

 
        /// <summary>
        /// Returns a handle for the device at the given enumeration index, or INVALID_HANDLE_VALUE
        /// when the index is 128 or more, no interface exists there, or initialisation fails.
        /// </summary>
        public static int OpenMask(uint uFlag, byte uClass, byte uSubClass, ushort uVendor, ushort uProduct, byte bBcdDevice, int index)
        {
            int hDev = INVALID_HANDLE_VALUE;
            string devicePathName;
            Guid pGuid = new Guid(WINUSB_ENDURA_GUID_STRING);

            if (index >= MAXUSBDEVICE)
            {
                return INVALID_HANDLE_VALUE;
            }

            try
            {
                devicePathName = GetDevicePathName(pGuid, index);
                if (devicePathName == null)
                {
                    return INVALID_HANDLE_VALUE;
                }

                // Reuses the entry of a path already in the list (Close leaves entries in place)
                // and initialises its device again.
                hDev = myDevs.FindIndex(d => d.Key == devicePathName);
                
                if (hDev == -1)
                {
                    // new device
                    WinUsbDevice xDev = new WinUsbDevice();
                    if (!xDev.InitializeDevice(devicePathName))
                    {
                        return INVALID_HANDLE_VALUE;
                    }
                    // A new path goes to the end, so the handles already given out do not move.
                    myDevs.Add(new KeyValuePair<String, WinUsbDevice>(devicePathName, xDev));
                    hDev = myDevs.Count - 1;
                }
                else if (!myDevs[hDev].Value.InitializeDevice(devicePathName))
                {
                    return INVALID_HANDLE_VALUE;
                }
            }
            catch
            {
                // An exception before a handle is known leaves hDev at -1, which is returned as
                // INVALID_HANDLE_VALUE; after that point, the device handle is closed and its
                // entry removed.
                if (hDev != INVALID_HANDLE_VALUE)
                {
                    myDevs[hDev].Value.CloseDeviceHandle();
                    myDevs.RemoveAt(hDev);
                    return INVALID_HANDLE_VALUE;
                }
            }

            return hDev;
        }

        public static void Close(int hUsb)
        {
            try
            {
                // The entry stays in the list: removing it would shift the handles that other
                // callers still hold for later paths.
                myDevs[hUsb].Value.CloseDeviceHandle();
            }
            catch
            {
                // ignore error - client wants the device to be closed 
            }
        }

        /// <summary>
        /// The pipe handle is the device handle itself. An out-of-range hUsb makes the lookup
        /// throw, and INVALID_HANDLE_VALUE is returned.
        /// </summary>
        public static int OpenPipe(int hUsb, byte uInterfaceNum, byte uPipeNum)
        {
            int hPipe = INVALID_HANDLE_VALUE;
            try
            {
                WinUsbDevice the_dev = myDevs[hUsb].Value;
                hPipe = hUsb;
            }
            catch
            {
            }
            return hPipe;
        }

        /// <summary>
        /// hPipe indexes myDevs directly; the count is reset first, so a failed transfer returns 0.
        /// </summary>
        public static int ReadFile(int hPipe, byte[] lpBuffer, uint nNumberOfBytesToRead,  ref uint lpNumberOfBytesRead, uint lpOverlapped) {
            
            lpNumberOfBytesRead = 0;
            try
            {
                myDevs[hPipe].Value.ReadViaBulkTransfer(nNumberOfBytesToRead, lpBuffer, ref lpNumberOfBytesRead);
            }
            catch
            {
            }
            return (int)lpNumberOfBytesRead;
        }
        /// <summary>
        /// Same scheme as ReadFile: a failed transfer returns 0 bytes written.
        /// </summary>
        public static int WriteFile(int hPipe, byte[] lpBuffer, uint nNumberOfBytesToWrite, ref uint lpNumberOfBytesWritten, uint lpOverlapped)
        {
            lpNumberOfBytesWritten = 0;
            try
            {
                myDevs[hPipe].Value.WriteViaBulkTransfer(nNumberOfBytesToWrite, lpBuffer, ref lpNumberOfBytesWritten);
            }
            catch
            {
            }
            return (int)lpNumberOfBytesWritten;
            
        }

        /// <summary>
        /// Pipe handles are device positions with nothing of their own to release, so this returns
        /// 0 without touching the device; Close releases the device itself.
        /// </summary>
        public static uint CloseHandle(int hPipe)
        {
            return 0;
        }

    }
}
