/*
 * Writes a ListView to a comma-separated file: one line of column header texts, then one line per
 * item with its subitem texts in column order.
 */
using System.Windows.Forms;
using System.IO;

namespace garnoTra.BLL
{
    public class ListViewToCsv
    {
        public static bool ExportToCsv(ListView oListView, string sFileName)
        {
            FileStream fs = new FileStream(sFileName,FileMode.Create,FileAccess.Write,FileShare.None);
            try
            {
                TextWriter tex = new StreamWriter(fs);

                string s = string.Empty;
            
                //列
                for (int i = 0; i < oListView.Columns.Count; i++)
                {
                    s += oListView.Columns[i].Text;
                    if (i < oListView.Columns.Count - 1)
                        s += ",";
                }
                tex.WriteLine(s);

                foreach (ListViewItem oItem in oListView.Items)
                {
                    s = string.Empty;
                    // Each item needs at least as many subitems as there are columns, or
                    // SubItems[i] throws.
                    for (int i = 0; i < oListView.Columns.Count; i++)
                    {
                        s += oItem.SubItems[i].Text;
                        if (i < oListView.Columns.Count - 1)
                            s += ",";
                    }
                    tex.WriteLine(s);

                }
                // Flushes the writer's buffer into the file stream before the finally block closes
                // the stream, because closing fs alone would leave buffered text unwritten.
                tex.Flush();
            }
            finally
            {
                fs.Close();
                fs.Dispose();
            }

            return true;

        }
    }
}
