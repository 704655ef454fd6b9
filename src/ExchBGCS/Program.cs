using System;
using System.Windows.Forms;
using System.Threading;

namespace ExchBGCS
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {

            var mutexId = "{6a3f0dff-d8a9-49ff-b9b7-cbf136838869}";

            using (Mutex mutex = new Mutex(false, "Global\\" + mutexId))
            {
                if (!mutex.WaitOne(0, false))
                {
                    return;
                }
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Form1 objForm1 = new Form1();
                
                objForm1.Load += (s, o) =>
                 {
                     objForm1.ShowInTaskbar = false;
                     objForm1.Visible = objForm1.ShowInTaskbar = false;
                 };

                Application.Run(objForm1);
            }
        }
    }
}
