/*
 * Shows the log file's full text read-only in a dialog, reading it once at construction and
 * scrolling to the top.
 */
using System.Windows.Forms;
using System.IO;

namespace FTPMakerClient
{
    public partial class ShowLog : Form
    {
        private string logPath;

        public ShowLog(string logFile)
        {
            InitializeComponent();
            logPath = logFile;
            txtLog.Text = File.ReadAllText(logPath);
            txtLog.SelectionLength = 0;
            txtLog.SelectionStart = 0;
            txtLog.ScrollToCaret();
        }
    }
}
