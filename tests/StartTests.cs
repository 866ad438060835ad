/*
 * Starts the program with the example settings file in its working folder and checks the FTP
 * destination shown in the main window.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace FTPMakerClient.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartsWithTheExampleSettingsAndShowsTheFtpDestination()
        {
            // The example file is looked up four folders above the test binaries.
            string example = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory,
                "..", "..", "..", "..", "example", "ftpuploader.xml");
            Work.Folder("ftpuploader.xml", File.ReadAllText(example));
            string shown = null;
            Ui.RunProgram("fcv.dat", form => shown = Work.Get<Label>(form, "lblFtp").Text);
            Assert.Equal("ftp://127.0.0.1:2121/upload", shown);
        }
    }
}
