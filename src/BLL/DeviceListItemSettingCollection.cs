/*
 * Keeps an ordered list of DeviceListItemSetting objects on top of CollectionBase. Add, Remove,
 * Contains and the indexer go through List, while the positional Add and AddRange write to
 * InnerList directly and skip CollectionBase's OnInsert and OnValidate hooks. GetValues returns a
 * new array that later changes do not affect.
 */
using System;
using System.Collections.Generic;


namespace garnoTra.BLL
{
    public class DeviceListItemSettingCollection : System.Collections.CollectionBase
    {
        public Type ItemType
        {
            get { return typeof(DeviceListItemSetting); }
        }

        public DeviceListItemSetting Add(DeviceListItemSetting oCln)
        {
            this.List.Add(oCln);
            return oCln;
        }

        /// <summary>
        /// nPos must be between 0 and Count. Inserting at Count appends.
        /// </summary>
        public DeviceListItemSetting Add(DeviceListItemSetting oGroup, int nPos)
        {
            this.InnerList.Insert(nPos, oGroup);
            return oGroup;
        }


        public DeviceListItemSetting Remove(DeviceListItemSetting oCln)
        {
            this.List.Remove(oCln);
            return oCln;
        }


        public bool Contains(DeviceListItemSetting oCln)
        {
            return this.List.Contains(oCln);
        }
        public DeviceListItemSetting this[int i]
        {
            get { return (DeviceListItemSetting)List[i]; }
            set { List[i] = value; }
        }


        public void AddRange(DeviceListItemSetting[] clns)
        {
            if (clns != null)
                this.InnerList.AddRange(clns);
        }


        public DeviceListItemSetting[] GetValues()
        {
            DeviceListItemSetting[] clns = new DeviceListItemSetting[this.List.Count];
            this.InnerList.CopyTo(clns);
            return clns;
        }

    }
}
