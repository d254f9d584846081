/*
 * Declares the state enums and event delegate signatures used by the device layer.
 * SerialPortDevice below moves its ConnectionStatus between the ConnectStatus values, sets
 * DeviceModes around batch downloads and live records, and sets BatchStatusEnum from its pool
 * thread.
 */
using System;

namespace garnoTra.BLL
{
    /// <summary>
    /// Set by the serial pool thread: Cacheging while packs are still being cached, and Processing
    /// once the pool is marked EOF and records are being built.
    /// </summary>
    public enum BatchStatusEnum
    {
        Cacheging = 0,
        Processing = 1,
        Normal = 2,
    }

    public enum ConnectStatus
    {
        NotConnected = 0,
        Connected = 1,
        Recording = 2,
        ConnectionError = 3,
        Upgrade = 4,
        RecordingComplete = 5,
    }

    /// <summary>
    /// SerialPortDevice sets BatchBegin when a bulk start order arrives, BatchEnd after every
    /// pooled record is processed, and Normal before each single live record.
    /// </summary>
    public enum DeviceModes
    {
        Normal = 0,
        BatchBegin = 1,
        BatchEnd = 2,
        NewSection = 3,
        Loding = 4,
        LodingComplete = 5,
    }

    public enum HardwareReason
    {
        Success = 0,
        Url = 1,
        Network = 2,
        Other = 3,
    }

    public enum PortTypes
    {
        SerialPort = 0,
        HID = 1,
        HID_BLE = 2,
        BLE = 3,
    }

    public delegate void ConnectStatusChanged(object sender, DeviceStatusEventArgs e);

    public delegate void DataArrival(object sender, DeviceRecordEventArgs e);

    public delegate void NewSectionEventHandler(object sender, NewSectionEventArgs e);

    public delegate void ReadingComplete(object sender, EventArgs e);

    public delegate void ReadingData(object sender, EventArgs e);

    public delegate void TransModeChange(object sender, DeviceModeEventArgs e);
}
