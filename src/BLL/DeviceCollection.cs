/*
 * Keeps an ordered list of Field objects on top of CollectionBase. Add, Remove, Contains and the
 * indexer go through List, while the positional Add and AddRange write to InnerList directly.
 * Those two therefore skip CollectionBase's OnInsert and OnValidate hooks. GetValues returns a new
 * array snapshot.
 */
using System;

using System.Collections;

namespace garnoTra.BLL
{
    internal class DeviceCollection : CollectionBase
    {



        public Type ItemType
        {
            get { return typeof(Field); }
        }





        public Field Add(Field oCln)
        {
            this.List.Add(oCln);
            return oCln;
        }


        /// <summary>
        /// nPos must be between 0 and Count. A position of Count appends.
        /// </summary>
        public Field Add(Field oGroup, int nPos)
        {
            this.InnerList.Insert(nPos, oGroup);
            return oGroup;
        }




        public Field Remove(Field oCln)
        {
            this.List.Remove(oCln);
            return oCln;
        }



        public bool Contains(Field oCln)
        {
            return this.List.Contains(oCln);
        }
        public Field this[int i]
        {
            get { return (Field)List[i]; }
            set { List[i] = value; }
        }


              

        public void AddRange(Field[] clns)
        {
            if (clns != null)
                this.InnerList.AddRange(clns);
        }


        /// <summary>
        /// Later changes to the collection do not affect the returned array.
        /// </summary>
        public Field[] GetValues()
        {
            Field[] clns = new Field[this.List.Count];
            this.InnerList.CopyTo(clns);
            return clns;
        }


    }
}
