using System;
using System.Windows.Forms;


using System.Diagnostics;
using System.IO;

namespace FTPMakerClient
{
    static class Program
    {
        /// <summary>
        /// One log file in the user's temp folder, shared by every run. The listener appends to it.
        /// </summary>
        static string logPath = Path.Combine(Path.GetTempPath(), "FTPMakerClient.log");
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(String[] args)
        {
            // Initialize trace listeners
            TextWriterTraceListener listener = new TextWriterTraceListener(logPath);
            // Information-level events and above reach the file, and Log writes at that level.
            listener.Filter = new EventTypeFilter(SourceLevels.Information);
            Trace.Listeners.Add(listener);
            // Each line reaches the file at once, so none is lost when the program ends.
            Trace.AutoFlush = true;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // let Application.Exit to exit...
            try
            {
                // args[0] is required. Any exception escaping the form, including a missing
                // argument, ends the program silently.
                Application.Run(new UploaderForm(args[0]));
            }
            catch (Exception)
            {
            }

        }

        public static void Log(String message)
        {
            Trace.TraceInformation(message);
        }
        
        public static string LogFile
        {
            get
            {
                return logPath;
            }
        }
    }
}
