using System;
using System.IO;
using System.Windows.Forms;
using garnoTra.BLL;

namespace garnoTra
{
    static class Program
    {
        /// <summary>
        /// Loads sysconfig.xml beside the executable, or starts from new settings when it is missing
        /// or unreadable, and runs the main window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            string sConfigFile = Path.Combine(Application.StartupPath, "sysconfig.xml");
            SysConfig oConfig = SysConfig.LoadFromFile(sConfigFile) ?? new SysConfig();
            Application.Run(new FormMain(oConfig, sConfigFile));
        }
    }
}
