/*
 * Holds the label/value pairs that a print header shows, in a typed wrapper over CollectionBase
 * whose members cast to and from PrintField.
 */
using System;
using System.Collections;

namespace garnoTra.BLL
{
    class PrintField
    {
        #region Public Member
        public string Name = string.Empty;
        public string Value = string.Empty;

        #endregion

        public PrintField(string sName, string sValue)
        {
            Name = sName;
            Value = sValue;
        }
    }

    #region Override Collection
    class PrintFieldCollection : System.Collections.CollectionBase
    {
        public Type ItemType
        {
            get
            {
                return typeof(PrintField);
            }
        }

        public PrintField Add(PrintField oCln)
        {
            this.List.Add(oCln);
            return oCln;
        }

        public PrintField Remove(PrintField oCln)
        {
            this.List.Remove(oCln);
            return oCln;
        }

        public bool Contains(PrintField oCln)
        {
            return List.Contains(oCln);
        }

        /// <summary>
        /// An index outside 0..Count-1 throws ArgumentOutOfRangeException from the underlying list.
        /// </summary>
        public PrintField this[int i]
        {
            get
            {
                return (PrintField)List[i];
            }
            set
            {
                List[i] = value;
            }
        }

        /// <summary>
        /// A null array is ignored. Items go straight into InnerList, so CollectionBase's OnInsert
        /// hooks do not run for them.
        /// </summary>
        public void AddRange(PrintField[] clns)
        {
            if (clns != null)
            {
                InnerList.AddRange(clns);
            }
        }

        /// <summary>
        /// Returns a new array in insertion order. Changing the array leaves the collection
        /// unchanged, although the PrintField objects themselves are shared.
        /// </summary>
        public PrintField[] GetValues()
        {
            PrintField[] item = new PrintField[List.Count];
            InnerList.CopyTo(item);
            return item;
        }
    }

    #endregion
}
