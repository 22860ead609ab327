/*
 * Starts the Windows Forms app on frmMain. Log appends timestamped lines to a file and, when the
 * sender is an Engine, also keeps its recent messages in eng.loadstrs.
 */
using System;
using System.Windows.Forms;
using System.IO;


namespace Tanks
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmMain());
        }
    }
    public class Log
    {
        private string f;
        public Log(string file)
        {
            f = file;
            // File.Create empties any existing file, and closing it at once frees the file for the
            // append opens in log.
            FileStream fs = File.Create(file);
            fs.Close();
        }
        public void log(object sender,string data)
        {
            StreamWriter sw = new StreamWriter(f, true);
            sw.WriteLine(DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second + "  [" + sender.ToString() + "] - "+data);
            sw.Close();
            if (sender.GetType() == typeof(Engine))
            {
                Engine eng = (Engine)sender;
                // A repeat of the newest entry is skipped. Otherwise slots 2..100 shift down to
                // 1..99 and slot 100 takes the new text, so slot 0 is never touched.
                if (eng.loadstrs[100] != data)
                {
                    for (int i = 1; i < 100; i++)
                    {
                        eng.loadstrs[i] = eng.loadstrs[i + 1];
                    }
                    eng.loadstrs[100] = data;
                }
            }
        }
    }
}
