using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace garnoTra.Protocol
{
    /// <summary>
    /// Reads input reports from a Linux hidraw node. Devices are found through
    /// /sys/class/hidraw/*/device/uevent and the node /dev/&lt;name&gt; is read as a file stream,
    /// one report a read, without a report ID byte for a device without numbered reports.
    /// </summary>
    public class JSHID
    {
        /// <summary>
        /// Roots of the enumeration and of the nodes; tests point them at a folder of their own.
        /// </summary>
        internal static string m_sSysRoot = "/sys/class/hidraw";
        internal static string m_sDevRoot = "/dev";

        public event EventHandler OnDisconnected;

        JSHIDPort m_oPort;
        string m_sDevPath;
        FileStream m_oStream;
        /// <summary>
        /// A report read still waiting for data; the next Read picks it up so none is lost.
        /// </summary>
        ReportRead m_oRead;

        public JSHID(JSHIDPort oPort)
        {
            m_oPort = oPort;
        }

        /// <summary>
        /// Every hidraw entry, whether or not a configuration exists for its name.
        /// </summary>
        public static List<JSHIDPort> GetHIDPorts()
        {
            List<JSHIDPort> lstPorts = new List<JSHIDPort>();
            foreach (string sEntry in GetEntries())
                lstPorts.Add(ReadPort(sEntry));
            return lstPorts;
        }

        /// <summary>
        /// No hidraw class (no HID driver loaded) means no devices.
        /// </summary>
        static string[] GetEntries()
        {
            if (!Directory.Exists(m_sSysRoot))
                return new string[0];
            return Directory.GetFileSystemEntries(m_sSysRoot);
        }

        static JSHIDPort ReadPort(string sEntry)
        {
            JSHIDPort oPort = new JSHIDPort();
            foreach (string sLine in File.ReadAllLines(Path.Combine(sEntry, "device", "uevent")))
            {
                string[] sPair = sLine.Split(new char[] { '=' }, 2);
                if (sPair[0] == "HID_NAME")
                    oPort.DeviceName = sPair[1];
                else if (sPair[0] == "HID_UNIQ")
                    oPort.SerialNumber = sPair[1];
                else if (sPair[0] == "HID_ID")
                    oPort.DeviceDesc = sPair[1];
            }
            return oPort;
        }

        /// <summary>
        /// The stream is open; the device may have gone since.
        /// </summary>
        public bool IsOpenHID
        {
            get
            {
                return m_oStream != null;
            }
        }

        /// <summary>
        /// The stream is open and its node is still there.
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return m_oStream != null && File.Exists(m_sDevPath);
            }
        }

        /// <summary>
        /// Opens the node of the first entry with the port's serial number. False when there is
        /// none or the node cannot be opened.
        /// </summary>
        public bool Open()
        {
            Close();
            foreach (string sEntry in GetEntries())
            {
                if (ReadPort(sEntry).SerialNumber != m_oPort.SerialNumber)
                    continue;
                m_sDevPath = Path.Combine(m_sDevRoot, Path.GetFileName(sEntry));
                try
                {
                    m_oStream = new FileStream(m_sDevPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads one report of nLen - 1 bytes into buf after a report ID of 0 at buf[0], and
        /// returns nLen. Returns 0 when none came within 100 ms; if the node has gone by then, the
        /// device is closed and OnDisconnected raised.
        /// </summary>
        public int Read(byte[] buf, int nLen)
        {
            if (m_oRead == null)
            {
                m_oRead = new ReportRead(m_oStream, nLen - 1);
            }
            if (m_oRead.m_thread.Join(100))
            {
                byte[] bytReport = m_oRead.m_bytReport;
                m_oRead = null;
                if (bytReport != null)
                {
                    buf[0] = 0;
                    Buffer.BlockCopy(bytReport, 0, buf, 1, nLen - 1);
                    return nLen;
                }
                // End of stream or a failed read: wait as for a report that did not come.
                Thread.Sleep(100);
            }
            if (m_oStream != null && !File.Exists(m_sDevPath))
            {
                Close();
                if (OnDisconnected != null)
                    OnDisconnected(this, new EventArgs());
            }
            return 0;
        }

        /// <summary>
        /// One report read on a thread of its own, so that Read waits for it 100 ms at a time.
        /// </summary>
        class ReportRead
        {
            FileStream m_oStream;
            public byte[] m_bytReport;
            public Thread m_thread;

            public ReportRead(FileStream oStream, int nLen)
            {
                m_oStream = oStream;
                m_bytReport = new byte[nLen];
                m_thread = new Thread(new ThreadStart(ThreadEntry));
                m_thread.IsBackground = true;
                m_thread.Start();
            }

            /// <summary>
            /// hidraw gives one report a read; a shorter one leaves the rest 0. m_bytReport is null
            /// at end of stream, or when the read fails because the device went or was closed.
            /// </summary>
            void ThreadEntry()
            {
                try
                {
                    if (m_oStream.Read(m_bytReport, 0, m_bytReport.Length) == 0)
                        m_bytReport = null;
                }
                catch (Exception)
                {
                    m_bytReport = null;
                }
            }
        }

        /// <summary>
        /// A read still pending on the old stream is dropped with it.
        /// </summary>
        public void Close()
        {
            if (m_oStream != null)
                m_oStream.Close();
            m_oStream = null;
            m_oRead = null;
        }
    }
}
