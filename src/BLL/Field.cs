/*
 * Describes one data item: how a raw device value is scaled and offset, its units and symbol,
 * where it sits in a device packet, and how it is shown. Load and Save read and write ten of the
 * fields in one fixed order, so the two must change together. DataPos, IsShowInList, UnSigned and
 * Index are not part of that layout. FieldCollection is a typed list of these items.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;

using System.Xml.Serialization;


namespace garnoTra.BLL
{
    /// <summary>
    /// 数据项，每一条数据
    /// </summary>
    public class Field
    {
        public string Name = "Name";//名称
        /// <summary>
        /// Its decimal digits decide how many places the Format property shows.
        /// </summary>
        public float Factor = 1;
        public float OffsetWert = 0;//实际值的偏移量
        public float OffsetSumm = 0;//求和值的偏移量
        public string Units = "V";//单位
        public string Symbol = "U"; //符号
        public bool FromDevice = true;//是否直接由设备产生
        public string Formula = string.Empty;
        public string Ruler =string.Empty;
        public int DataLength = 2;//记录每个字段的长度是多少
        public int DataPos;    //记录每个字段在设备数据包中的位置
        public bool IsShowInList;  //是否显示在表格中
        public bool UnSigned;  //是否有符号位(规定，有符号的最高数位为1)
        [NonSerialized]
        public int Index;
        /// <summary>
        /// Cache for Format, built on the first read.
        /// </summary>
        [NonSerialized]
        [XmlIgnore()]
        private string _Format=string.Empty;

        public Field()
        {

        }

        public Field(Field oField)
        {
            this.Name=oField.Name;
            this.Factor=oField.Factor;
            this.OffsetWert=oField.OffsetWert;
            this.OffsetSumm=oField.OffsetSumm;
            this.Units=oField.Units;
            this.Symbol=oField.Symbol;
            this.UnSigned = oField.UnSigned;
            this.FromDevice = oField.FromDevice;
            this.Ruler=oField.Ruler;
            this.DataLength=oField.DataLength;
            this.Formula=string.Empty;

        }

        public string RulerName
        {
            get
            {
                if(this.Ruler==string.Empty)
                    return this.Name;
                else
                    return this.Ruler;
            }
        }

        /// <summary>
        /// Builds the pattern from the text of Factor, with one zero per digit after the point.
        /// Factor 0.01 gives "0.01", point at index 1, 4-1-1 = 2 decimals, so "#########0.00".
        /// Factor 1 has no point and gives "#########0". The result is cached, so changing Factor
        /// afterwards leaves the old pattern in place.
        /// </summary>
        public string Format
        {
            get
            {
                if (_Format == string.Empty)
                {
                    string s = Factor.ToString();
                    int n = s.IndexOf(".");
                    if (n == -1)
                    {
                        _Format = "#########0";
                    }
                    else
                    {
                        _Format = "#########0.";
                        int nCount = s.Length - n - 1;
                        for (int i = 0; i < nCount; i++)
                            _Format += "0";
                    }
                }
                return _Format; 
            }
        }

        /// <summary>
        /// Reads the fields in exactly the order Save writes them; a stream written with a
        /// different order or field set misreads every later value.
        /// </summary>
        public virtual void Load(BinaryReader oReader,int nVersion)
        {    
    
            Name=oReader.ReadString();
            Factor=oReader.ReadSingle();
            OffsetWert=oReader.ReadSingle();
            OffsetSumm = oReader.ReadSingle();
            Units=oReader.ReadString();
            Symbol=oReader.ReadString();
            FromDevice=oReader.ReadBoolean();
            Formula=oReader.ReadString();
            Ruler=oReader.ReadString();
            this.DataLength=oReader.ReadInt32();
        }
        public virtual void Save(BinaryWriter oWriter)
        {
            oWriter.Write(Name);
            oWriter.Write(Factor);
            oWriter.Write(OffsetWert);
            oWriter.Write(OffsetSumm);
            oWriter.Write(Units);
            oWriter.Write(Symbol);
            oWriter.Write(FromDevice);
            oWriter.Write(Formula);
            oWriter.Write(Ruler);
            oWriter.Write(DataLength);

        }
    }

    /// <summary>
    /// Fileds class,数据项列表
    /// </summary>
    public class FieldCollection:CollectionBase
    {
        #region default members
        public Type ItemType
        { get { return typeof(Field); } }

        public Field Add(Field oCln)
        {
            List.Add(oCln);
            return oCln;
        }
        /// <summary>
        /// Inserts through InnerList, so unlike Add it skips CollectionBase's null check. An nPos
        /// beyond Count throws ArgumentOutOfRangeException.
        /// </summary>
        public Field Add(Field oGroup, int nPos)
        {
            InnerList.Insert(nPos, oGroup);

            return oGroup;
        }
        public Field Remove(Field oCln)
        {
            List.Remove(oCln);
            return oCln;
        }

        public bool Contains(Field oCln)
        {
            return List.Contains(oCln);
        }

        public Field this[int i]
        {
            get { return (Field)List[i]; }
            set { List[i] = value; }
        }

        /// <summary>
        /// Null input is ignored, and items are appended without per-item validation.
        /// </summary>
        public void AddRange(Field[] clns)
        {
            if (clns != null)
                this.InnerList.AddRange(clns);
        }

        /// <summary>
        /// Returns a new array of the same item references.
        /// </summary>
        public Field[] GetValues()
        {
            Field[] clns = new Field[List.Count];
            this.InnerList.CopyTo(clns);
            return clns;
        }


        #endregion
    
    }
}
