/*
 * Drives the main window's About box, log window and saved position through its private handlers
 * and through the real program entry point, each test in a new working folder holding a small ini
 * file. Modal windows are picked up by the Modals timer, which lets a test inspect them and then
 * closes them or leaves them open. Window placement is checked across two program runs that share
 * the user settings saved in between.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using FTPMakerClient.Properties;
using Xunit;

namespace FTPMakerClient.Tests
{
    public class FormsTests
    {
        /// <summary>
        /// Small ini text written into each test's working folder.
        /// </summary>
        const string INI = "ftp_serv=h\ncompress=0";

        [Fact]
        public void AboutShowsItsLogoAndTextAndClosesByItself()
        {
            Work.Folder("ftpuploader.ini", INI);
            using (Ui ui = new Ui())
            using (Bitmap logo = new Bitmap(48, 40))
            {
                string text = null;
                Stopwatch watch = Stopwatch.StartNew();
                // Called on every Modals tick: it paints the About logo into the bitmap and reads
                // the window's text, and it keeps the window open by returning true for up to ten
                // seconds, so the 3 to 10 second range below shows that the window closed itself.
                ui.Modals.Handle = form =>
                {
                    using (Graphics graphics = Graphics.FromImage(logo))
                    {
                        Work.Call(form, "ShowLogo", form, new PaintEventArgs(graphics, new Rectangle(0, 0, 48, 40)));
                    }
                    text = Work.Get<RichTextBox>(form, "richTextBox1").Text;
                    return watch.Elapsed.TotalSeconds < 10;
                };
                Work.Call(ui.Form, "pictAbout_Click", ui.Form, EventArgs.Empty);
                Assert.InRange(watch.Elapsed.TotalSeconds, 3, 10);
                Assert.StartsWith("FTP Maker Uploader sends files", text);
                // A new Bitmap starts fully transparent, so a nonzero alpha at its centre shows
                // that ShowLogo drew onto it.
                Assert.NotEqual(0, logo.GetPixel(24, 20).A);
            }
        }

        [Fact]
        public void TheAboutLinkOfAnUnregisteredCopyOpensThePurchasePageAndCloses()
        {
            // Mono runs a URL given to Process.Start as a path first, so an executable at that path
            // in the working folder stands in for the browser and records the call.
            string folder = Work.Folder("ftpuploader.ini", INI);
            // The URL becomes nested folders here, and the script creates "opened" in the folder
            // it runs from.
            string browser = Path.Combine(folder, "http:", "www.vendor.example", "buy.html");
            Directory.CreateDirectory(Path.GetDirectoryName(browser));
            File.WriteAllText(browser, "#!/bin/sh\ntouch opened\n");
            // Without the execute bit the script could not run in place of the browser.
            Process.Start("chmod", "+x " + browser).WaitForExit();
            using (Ui ui = new Ui())
            {
                // The handler clicks the link and returns true, so Modals never closes the window;
                // closing within three seconds therefore comes from the link itself.
                ui.Modals.Handle = form =>
                {
                    Work.Call(form, "linkLabel1_LinkClicked", form, null);
                    return true;
                };
                Stopwatch watch = Stopwatch.StartNew();
                Work.Call(ui.Form, "pictAbout_Click", ui.Form, EventArgs.Empty);
                Assert.InRange(watch.Elapsed.TotalSeconds, 0, 3);
            }
            // The script runs as a separate process, so this waits up to 50 × 100 ms = 5 seconds
            // for its marker file.
            for (int tries = 0; tries < 50 && !File.Exists(Path.Combine(folder, "opened")); tries++)
            {
                System.Threading.Thread.Sleep(100);
            }
            Assert.True(File.Exists(Path.Combine(folder, "opened")));
        }

        [Fact]
        public void TheLogWindowShowsTheWholeLogWithThisRunsLines()
        {
            Work.Folder("ftpuploader.ini", INI);
            string marker = "run " + Guid.NewGuid();
            TextBox log = null;
            // Inside the running program, a second Modals catches the log window, keeps its text
            // box and returns false so the window is closed.
            Ui.RunProgram("fcv.dat", form =>
            {
                using (Modals modals = new Modals())
                {
                    modals.Handle = shown =>
                    {
                        log = Work.Get<TextBox>(shown, "txtLog");
                        return false;
                    };
                    // The unique marker is logged just before the window opens, so finding it
                    // shows the window reads lines written during this run.
                    Program.Log(marker);
                    Work.Call(form, "pictLogger_Click", form, EventArgs.Empty);
                }
            });
            Assert.Equal(File.ReadAllText(Program.LogFile), log.Text);
            Assert.Contains(marker, log.Text);
            // A selection start of 0 means the caret sits at the top of the text.
            Assert.Equal(0, log.SelectionStart);
        }

        [Fact]
        public void TheWindowIsCentredFirstAndThenComesBackWhereItWasClosed()
        {
            Work.Folder("ftpuploader.ini", INI);
            // Saving (0, 0) clears any position that an earlier test stored.
            Settings.Default.Location = Point.Empty;
            Settings.Default.Save();
            Point second = Point.Empty;
            Ui.RunProgram("fcv.dat", form =>
            {
                Rectangle screen = Screen.PrimaryScreen.WorkingArea;
                // Only the horizontal position is checked, within 10 pixels of (working-area width
                // − form width) / 2.
                Assert.InRange(form.Left, (screen.Width - form.Width) / 2 - 10, (screen.Width - form.Width) / 2 + 10);
                // This position is set before RunProgram closes the form, so the second run should
                // restore it.
                form.Location = new Point(123, 77);
            });
            // Reload drops the values held in memory, so the second run reads what the first run
            // saved.
            Settings.Default.Reload();
            Ui.RunProgram("fcv.dat", form => second = form.Location);
            Assert.Equal(new Point(123, 77), second);
        }
    }
}
