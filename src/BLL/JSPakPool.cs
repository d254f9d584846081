/*
 * Buffers the packets of one bulk download so the HID read loop can add them while a second thread
 * reads them by position. EOF tells the reader that input has ended, and IsComplete tells the
 * writer that processing has finished. Both are plain fields set by one thread and polled by the
 * other.
 */
using System;
using System.Collections.Generic;
using garnoTra.Protocol;

namespace garnoTra.BLL
{
    /// <summary>
    /// Shared between the HID reader, which appends, and the pool thread, which indexes, so every
    /// access to the list takes the lock.
    /// </summary>
    public class JSPakPool
    {
        bool _IsEOF=false;
        public bool IsComplete = false;
        /// <summary>
        /// Number of records the start packet announced, not the number of packets held.
        /// </summary>
        public int TotalCount;
        private List<JSHidRecvPack> _lstPaks = new List<JSHidRecvPack>();
        private int ActCount=0;
        public JSPakPool(int nCount)
        {
            TotalCount = nCount;
        }
        public bool EOF
        {
            get { return _IsEOF; }
            set { _IsEOF = value; }
        }
        public void Append(JSHidRecvPack oPak)
        {
            lock (this)
            {
                _lstPaks.Add(oPak);
                ActCount ++;
            }
        }
        public int Count
        {
            get { lock (this) { return _lstPaks.Count; } }
        }
        /// <summary>
        /// Returns null past the end instead of throwing; the pool thread relies on this to count
        /// missing records.
        /// </summary>
        public JSHidRecvPack this[int n]
        {
            get
            {
                lock (this)
                {
                    if (n < _lstPaks.Count)
                        return _lstPaks[n];
                    else
                        return null;
                }
            }
            
        }
        public JSHidRecvPack Pop()
        {
            lock (this)
            {
                JSHidRecvPack oPk = null;
                if (_lstPaks.Count > 0)
                {
                    oPk = _lstPaks[0];
                    _lstPaks.Remove(oPk);
                }
                return oPk;
            }
        }

        public void Clear()
        {
            lock (this)
            {
                _lstPaks.Clear();
            }
        }
    }
}
