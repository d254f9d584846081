/*
 * Holds named integer statuses and a typed list of them, and writes them to and reads them from a
 * binary stream. The collection's Save writes the item count as an Int32 and then each item's name
 * string and Int32 value. Its Load clears the list and reads the same layout back, so both sides
 * must keep this field order.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;

namespace garnoTra.BLL
{
    /// <summary>
    /// 设备状态定义在这里
    /// </summary>
    public class DeviceStatus
    {
        private int _Value;
        private string _Name=string.Empty;

        public DeviceStatus()
        {
        }
        public DeviceStatus(string sName,int nValue)
        {
            _Name=sName;
            _Value=nValue;
        }
        public int Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value=value;
            }
        }
        /// <summary>
        /// Reads the name and then the value, the same order Save writes them.
        /// </summary>
        public void Load(BinaryReader oReader,int nVersion)
        {
            _Name=oReader.ReadString();
            _Value=oReader.ReadInt32();
        }
        public void Save(BinaryWriter oWriter)
        {
            oWriter.Write(_Name);
            oWriter.Write(_Value);
        }
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name=value;
            }
        }
    }

    public class DeviceStatusCollection:CollectionBase
    {
        #region default members
        public  Type ItemType
        { get { return typeof(DeviceStatus); } }

        /// <summary>
        /// Goes through CollectionBase.List, so a null item throws ArgumentNullException. The
        /// positional overload below inserts into InnerList directly and skips that check.
        /// </summary>
        public  DeviceStatus Add(DeviceStatus oCln)
        {
            List.Add(oCln);
            return oCln;
        }
        public DeviceStatus Add(DeviceStatus oGroup, int nPos)
        {
            InnerList.Insert(nPos, oGroup);

            return oGroup;
        }
        /// <summary>
        /// CollectionBase throws ArgumentException when the item is not in the list.
        /// </summary>
        public DeviceStatus Remove(DeviceStatus oCln)
        {
            List.Remove(oCln);
            return oCln;
        }

        public bool Contains(DeviceStatus oCln)
        {
            return List.Contains(oCln);
        }

        public DeviceStatus this[int i]
        {
            get { return (DeviceStatus)List[i]; }
            set { List[i] = value; }
        }

        public void AddRange(DeviceStatus[] clns)
        {
            if (clns != null)
                this.InnerList.AddRange(clns);
        }

        /// <summary>
        /// Returns a new array holding the same item references; adding or removing items
        /// afterwards does not change it.
        /// </summary>
        public DeviceStatus[] GetValues()
        {
            DeviceStatus[] clns = new DeviceStatus[List.Count];
            this.InnerList.CopyTo(clns);
            return clns;
        }


        #endregion
        public void Load(BinaryReader oReader,int nVersion)
        {
            // Clears first so a load replaces the list rather than appending to it; a stored count
            // of zero leaves the list empty.
            this.Clear();
            int nTotal=oReader.ReadInt32();
            for(int i=0;i<nTotal;i++)
            {
                DeviceStatus oGroup=new DeviceStatus();
                oGroup.Load(oReader,nVersion);
                this.Add(oGroup);
            }

        }

        public void Save(BinaryWriter oWriter)
        {
            oWriter.Write(this.Count);
            for(int i=0;i<this.Count;i++)
            {
                this[i].Save(oWriter);
            }
        }




    }
}
