/*
 * Keeps a typed list of Channel objects on top of CollectionBase. Add, Remove, Contains and the
 * indexer go through List, which runs CollectionBase's hooks. The positional Add, AddRange and
 * GetValues work on InnerList directly and skip those hooks. GetValues returns a new array in list
 * order.
 */
using System;
using System.Collections.Generic;

namespace garnoTra.BLL
{

    public class ChannelCollection : System.Collections.CollectionBase
    {
        public Type ItemType
        {
            get { return typeof(Channel); }
        }
        public Channel Add(Channel oCln)
        {
            List.Add(oCln);
            return oCln;
        }

        /// <summary>
        /// nPos must be from 0 to Count inclusive, or Insert throws.
        /// </summary>
        public Channel Add(Channel oGroup, int nPos)
        {
            this.InnerList.Insert(nPos, oGroup);
            return oGroup;
        }
  
        public Channel Remove(Channel oCln)
        {
            List.Remove(oCln);
            return oCln;
        }

        public bool Contains(Channel oCln)
        {
            return List.Contains(oCln);
        }

        public Channel this[int i] 
        {
            get { return (Channel)List[i]; }
            set { List[i] = value; }
        }

        public void AddRange(Channel[] clns)
        {
            // A null array is ignored and adds nothing.
            if (clns != null)
                this.InnerList.AddRange(clns);
        }
        public Channel[] GetValues()
        {
            Channel[] clns = new Channel[this.List.Count];
            this.InnerList.CopyTo(clns);
            return clns;
        }
    }
}
