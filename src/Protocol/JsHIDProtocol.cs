/*
 * Declares interop structs, packet-type and order codes, and a native callback signature for HID
 * device communication.
 */
using System;
using System.Runtime.InteropServices;

namespace garnoTra.Protocol
{
    #region helper structs
    [StructLayout(LayoutKind.Sequential,CharSet = CharSet.Auto)]
    public struct HIDD_ATTRIBUTES
    {
        public int Size;
        public ushort VendorID;
        public ushort ProductID;
        public ushort VersionNumber;
    }
    /// <summary>
    /// Field order and Int32 widths mirror the Win32 COMMTIMEOUTS layout, so fields must not be
    /// reordered.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct COMMTIMEOUTS
    {
        public Int32 ReadIntervalTimeout;
        public Int32 ReadTotalTimeoutMultiplier;
        public Int32 ReadTotalTimeoutConstant;
        public Int32 WriteTotalTimeoutMultiplier;
        public Int32 WriteTotalTimeoutConstant;
    }
    #endregion

    #region JsHID protocol
    /// <summary>
    /// Offline data codes are their online counterparts with the low bit set, e.g. 0x10 to 0x11.
    /// </summary>
    public enum JsHIDPackTypes
    {
        Data_None = 0x00,
        Data_Online = 0x10,
        Data_Offline = 0x11,
        Data_IR_Online = 0x30,
        Data_IR_Offline = 0x31,
        Order = 0x20
    }
    public enum JsHIDOrders
    {
        ORDER_NONE = 0x00,
        ORDER_STARTBULK = 0x20,
        ORDER_ENDBULK = 0x21,
        ORDER_NEWSECTION = 0x22,
        ORDER_TIMEVALUE = 0x23
    }
    #endregion

    /// <summary>
    /// Cdecl lets native code invoke this delegate directly.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int UPGRADE_RUN_CALLBACK(int value);

}
