/*
 * Turns one received device packet, either a split text line or a raw byte buffer, into a command
 * or a data record, with a DeviceConfig saying where each value sits. Each constructor hands off
 * to FromString or FromBuffer, which set PakType and Order and then fill the record count, time
 * value, channel, status, time stamp and per-field values. Text commands are known by their first
 * token. Other text lines are read token by token for HID and HID_BLE ports, or by configured
 * index for other ports. Binary packets take their type from byte 1 and are read at configured
 * offsets with BitConverter, which uses the machine's byte order.
 */
using System;
using garnoTra.BLL;

namespace garnoTra.Protocol
{
    public class JSHidRecvPack
    {
        public JsHIDPackTypes PakType = JsHIDPackTypes.Data_Offline;

        public JsHIDOrders Order = JsHIDOrders.ORDER_NONE;
        /// <summary>
        /// Default of 2000 stays whenever the packet carries no interval, for example an ENDBULK
        /// order or a data packet whose config has no interval.
        /// </summary>
        protected int _TimeValue = 2000;

        protected int _RecordCount = 0;

        /// <summary>
        /// Stays null for order packets; for data packets it has one slot per configured field, and
        /// slots for fields not FromDevice stay 0.
        /// </summary>
        protected int[] _Data = null;
        /// <summary>
        /// A channel of 1 is used whenever the config has no channel position.
        /// </summary>
        protected int _Channel = 1;
        protected int _Status;
        protected long _TimeStamp;
        protected int _BatType;
        protected int _CycleCount;

        public int TimeValue { get { return _TimeValue; } }
        public int RecordCount { get { return _RecordCount; } }
        public int[] Data { get { return _Data; } }
        public int Channel { get { return _Channel; } }
        public int Status { get { return _Status; } }
        public long TimeStamp { get { return _TimeStamp; } }

        public JSHidRecvPack(byte[] buffer, DeviceConfig oCfg)
        {
            FromBuffer(buffer, oCfg);
        }
        public JSHidRecvPack(string[] sPak, DeviceConfig oCfg)
        {
            FromString(sPak, oCfg);
        }
        protected void FromString(string[] sPak, DeviceConfig oCfg)
        {
            // The command words must match the whole first token exactly; STARTBULK expects the
            // record count in token 1 and the time value in token 2.
            if (sPak[0] == "$STARTBULK")
            {
                PakType = JsHIDPackTypes.Order;
                Order = JsHIDOrders.ORDER_STARTBULK;
                _RecordCount = int.Parse(sPak[1]);
                _TimeValue=int.Parse(sPak[2]);                
            }
            else if (sPak[0] == "$ENDBULK")
            {
                PakType = JsHIDPackTypes.Order;
                Order = JsHIDOrders.ORDER_ENDBULK;
            }
            else if (sPak[0] == "$NEWSECTION")
            {
                PakType = JsHIDPackTypes.Order;
                Order = JsHIDOrders.ORDER_NEWSECTION;
                _TimeValue = int.Parse(sPak[1]);
            }
            else if (sPak[0] == "$TIMEVALUE")
            {
                PakType = JsHIDPackTypes.Order;
                Order = JsHIDOrders.ORDER_TIMEVALUE;
                _TimeValue = int.Parse(sPak[1]);
            }
            else
            {
                // On HID ports the position settings act only as on/off flags: enabled values are
                // taken in the fixed order channel, status, time stamp, interval, battery type,
                // cycle count, then each FromDevice field. For example, with only channel and time
                // stamp enabled and two device fields, tokens "$3","1","","5","7" give channel 3,
                // status 1, time stamp 0 and data 5 and 7.
                if (oCfg.PortType == PortTypes.HID || oCfg.PortType== PortTypes.HID_BLE)
                {
                    int iToken = 0;
                    PakType = JsHIDPackTypes.Data_Offline;
                    Order = JsHIDOrders.ORDER_NONE;
                    // Stripping the leading "$" lets the first value parse as a number; a token
                    // that is only "$" is left as it is.
                    if (sPak[0].StartsWith("$") && sPak[0].Length > 1)
                        sPak[0] = sPak[0].Substring(1);

                    if (oCfg.ChannelPos != -1)
                        _Channel = int.Parse(sPak[iToken++]);
                    else
                        _Channel = 1;

                    _Status = int.Parse(sPak[iToken++]);

                    // An enabled time stamp takes the next token in sequence even when it is blank,
                    // which leaves the time stamp at 0.
                    if (oCfg.TimeStampPos != -1 && sPak[iToken++] != string.Empty)
                        _TimeStamp = long.Parse(sPak[iToken - 1]);

                    if (oCfg.IntervalPos != -1)
                        _TimeValue = int.Parse(sPak[iToken++]);

                    if (oCfg.BatTypePos != -1)
                        _BatType = int.Parse(sPak[iToken++]);

                    if (oCfg.CycleCountPos != -1)
                        _CycleCount = int.Parse(sPak[iToken++]);


                    _Data = new int[oCfg.Fields.Count];
                    for (int iField = 0; iField < _Data.Length; iField++)
                    {
                        if (oCfg.Fields[iField].FromDevice)
                            _Data[iField] = int.Parse(sPak[iToken++]);
                    }
                }
                else
                {
                    // Other ports index tokens by the configured positions, so token order follows
                    // the config; status is always read at LogStatePos, and a blank time stamp
                    // token leaves 0.
                    PakType = JsHIDPackTypes.Data_Online;
                    Order = JsHIDOrders.ORDER_NONE;
                    if (sPak[0].StartsWith("$") && sPak[0].Length > 1)
                        sPak[0] = sPak[0].Substring(1);
                    if (oCfg.ChannelPos != -1)
                        _Channel = int.Parse(sPak[oCfg.ChannelPos]);
                    _Status = int.Parse(sPak[oCfg.LogStatePos]);
                    if (oCfg.TimeStampPos != -1 && sPak[oCfg.TimeStampPos] != string.Empty)
                        _TimeStamp = long.Parse(sPak[oCfg.TimeStampPos]);
                    _Data = new int[oCfg.Fields.Count];
                    for (int iField = 0; iField < _Data.Length; iField++)
                    {
                        if (oCfg.Fields[iField].FromDevice)
                            _Data[iField] = int.Parse(sPak[oCfg.Fields[iField].DataPos]);
                    }
                }
            }
        }
        protected void FromBuffer(byte[] buffer, DeviceConfig oCfg)
        {
            // Byte 0 is not read; a type byte matching neither branch below leaves every value at
            // its default.
            PakType = (JsHIDPackTypes)buffer[1];

            if (PakType == JsHIDPackTypes.Order)
            {
                Order = (JsHIDOrders)buffer[2];
                if (Order == JsHIDOrders.ORDER_STARTBULK)
                {
                    // STARTBULK carries the record count in bytes 3 to 6 and the time value in
                    // bytes 7 to 10.
                    _RecordCount = BitConverter.ToInt32(buffer, 3);
                    _TimeValue = BitConverter.ToInt32(buffer, 7);
                   
                }
                else if (Order == JsHIDOrders.ORDER_ENDBULK)
                {

                }
                else if (Order == JsHIDOrders.ORDER_NEWSECTION)
                {
                    _TimeValue = BitConverter.ToInt32(buffer, 3);
                }
                else if (Order == JsHIDOrders.ORDER_TIMEVALUE)
                {
                    _TimeValue = BitConverter.ToInt32(buffer, 3);
                }
            }
            else if (PakType == JsHIDPackTypes.Data_Offline || PakType == JsHIDPackTypes.Data_Online)
            {
                // The interval is read at fixed offset 2, not at IntervalPos; when an interval is
                // configured, the time stamp is not read even if TimeStampPos is set.
                if (oCfg.IntervalPos != -1)
                    _TimeValue = BitConverter.ToInt32(buffer, 2);
                else if (oCfg.TimeStampPos != -1)
                {
                    // Any length other than 4 is read as an 8-byte value.
                    if (oCfg.TimeStampLength == 4)
                        _TimeStamp = BitConverter.ToInt32(buffer, oCfg.TimeStampPos);
                    else
                        _TimeStamp = BitConverter.ToInt64(buffer, oCfg.TimeStampPos);
                }    
                
                if (oCfg.ChannelPos != -1)
                {
                    // A channel length other than 1 or 2 leaves the channel at 1.
                    if (oCfg.ChannelLength == 1)
                        _Channel = buffer[oCfg.ChannelPos];
                    else if (oCfg.ChannelLength == 2)
                        _Channel = BitConverter.ToInt16(buffer, oCfg.ChannelPos);
                }
                else
                    _Channel = 1;

                if(oCfg.LogStatePos!=-1)
                {
                    // Only a one-byte status is decoded; other lengths leave the status at 0.
                    if (oCfg.LogStateLength == 1)
                        _Status = buffer[oCfg.LogStatePos];
                }

                _Data = new int[oCfg.Fields.Count];

                for (int iField = 0; iField < _Data.Length; iField++)
                {
                    if (oCfg.Fields[iField].FromDevice)
                    {
                        // A length of 1 gives 0 to 255, a length of 2 is signed or unsigned by the
                        // field's UnSigned flag, and any other length is read as a 4-byte signed
                        // value. For example, bytes FF FF give 65535 when UnSigned is set and -1
                        // when it is not.
                        if (oCfg.Fields[iField].DataLength == 1)
                            _Data[iField] = buffer[oCfg.Fields[iField].DataPos];
                        else if (oCfg.Fields[iField].DataLength == 2)
                        {
                            if (oCfg.Fields[iField].UnSigned)
                                _Data[iField] = BitConverter.ToUInt16(buffer, oCfg.Fields[iField].DataPos);
                            else
                                _Data[iField] = BitConverter.ToInt16(buffer, oCfg.Fields[iField].DataPos);
                        }
                        else
                            _Data[iField]=BitConverter.ToInt32(buffer, oCfg.Fields[iField].DataPos);
                    }
                }
            }
        }
    }
}
