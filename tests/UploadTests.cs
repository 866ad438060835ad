/*
 * Runs the form end to end against the FtpServer fixture, which xUnit creates once and shares
 * among all tests in this class. Settings writes an INI pointing at the fixture's port, with lines
 * given by a test appended after the defaults so that they override them. Ui.Drop feeds paths to
 * the form as if dropped. Ui.Statuses records every status text, OnStatus runs on each one while
 * the upload is still in progress, and Modals collects message boxes. Results are checked on the
 * server side through server.Uploaded and server.Root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace FTPMakerClient.Tests
{
    public class UploadTests : IClassFixture<FtpServer>
    {
        readonly FtpServer server;

        public UploadTests(FtpServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// A working folder whose INI settings point at the server; later lines win.
        /// </summary>
        string Settings(params string[] lines)
        {
            // The defaults upload to the upload folder with zipping off and passive mode on.
            return Work.Folder("ftpuploader.ini", string.Join("\n", new[] {
                "ftp_serv=127.0.0.1:" + server.Port, "ftp_user=user", "ftp_pwd=secret",
                "ftp_dir=upload", "compress=0", "pasmode=1" }.Concat(lines)));
        }

        static string[] Entries(string zip)
        {
            using (ZipFile file = new ZipFile(zip))
            {
                // Names are sorted so the comparisons don't depend on the order entries were
                // written in the zip.
                return file.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n).ToArray();
            }
        }

        [Fact]
        public void DroppedFilesGoUpIntoTheFtpFolder()
        {
            string work = Settings();
            string a = Work.File(work, "a.txt", 1000), b = Work.File(work, "b.bin", 70000), c = Work.File(work, "c.txt", 10);
            using (Ui ui = new Ui())
            {
                // A drop that arrives while files are going up is ignored.
                ui.OnStatus = status =>
                {
                    if (status.StartsWith("Uploading b.bin... ("))
                    {
                        // Runs while b.bin is still going up, so c.txt must never reach the
                        // server.
                        ui.Drop(c);
                    }
                };
                ui.Drop(a, b);
                Assert.Equal(File.ReadAllBytes(a), File.ReadAllBytes(server.Uploaded("a.txt")));
                Assert.Equal(File.ReadAllBytes(b), File.ReadAllBytes(server.Uploaded("b.bin")));
                Assert.False(File.Exists(server.Uploaded("c.txt")));
                Assert.Contains("Uploading b.bin... (100%)", ui.Statuses);
                // The status text is spelled as the program writes it. It appears once for both
                // files, so a single connection serves the whole drop.
                Assert.Single(ui.Statuses, "Disconnetting...");
                Assert.Equal("Done", ui.Statuses.Last());
                Assert.Empty(ui.Modals.Messages);
            }
        }

        [Fact]
        public void ADroppedFolderGoesUpZippedAndTheTemporaryZipIsRemoved()
        {
            string work = Settings("pasmode=0");
            // The GUID makes the zip name unique on the shared server and in the temp folder, so
            // earlier runs can't make the checks pass.
            string name = "docs" + Guid.NewGuid().ToString("N");
            Work.File(work, name + "/a.txt", 100);
            Work.File(work, name + "/sub/b.txt", 200);
            using (Ui ui = new Ui())
            {
                ui.Drop(Path.Combine(work, name));
                // Entries keep the dropped folder's name as their root and use forward slashes,
                // with subfolders kept.
                Assert.Equal(new[] { name + "/a.txt", name + "/sub/b.txt" }, Entries(server.Uploaded(name + ".zip")));
                Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), name + ".zip")));
                Assert.Equal(new[] { "Done", "Removing temporary zip files...", "Done." }, ui.Statuses.Skip(ui.Statuses.Count - 3));
            }
            // A file that can't be read stops its zip: the error is shown and nothing goes up.
            string held = Work.File(work, name + "/held/c.txt", 300);
            using (Ui ui = new Ui())
            using (File.Open(held, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                ui.Drop(Path.Combine(work, name, "held"));
                Assert.StartsWith("FTP Uploader: Sharing violation", ui.Modals.Messages.Single());
                Assert.False(File.Exists(server.Uploaded("held.zip")));
                Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "held.zip")));
                // The temporary zip is removed even when the batch ends with errors.
                Assert.Equal(new[] { "Done with errors", "Removing temporary zip files...", "Done." }, ui.Statuses.Skip(ui.Statuses.Count - 3));
            }
        }

        [Fact]
        public void WithZipEverythingGoesUpAsOneTimeStampedZip()
        {
            // The placeholders become the FTP user and the Windows user name. With
            // compress=always, the loose file and the folder share one zip named prefix_date_time.
            string work = Settings("compress=always", "prefix=%%FTP_USER%%-%%WIN_USER%%");
            string a = Work.File(work, "a.txt", 100);
            Work.File(work, "docs/b.txt", 200);
            using (Ui ui = new Ui())
            {
                ui.Drop(a, Path.Combine(work, "docs"));
            }
            string zip = Directory.GetFiles(Path.Combine(server.Root, "upload"), "user-" + Environment.UserName + "_*.zip").Single();
            Assert.Matches(@"_\d{8}_\d{6}\.zip$", zip);
            Assert.Equal(new[] { "a.txt", "docs/b.txt" }, Entries(zip));
        }

        static FieldInfo Field(string name)
        {
            // Reads FileDialog's private fields by name via reflection. GetField returns null when
            // no such field exists.
            return typeof(FileDialog).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
        }

        [Fact]
        public void FilesPickedWithClickHereGoUp()
        {
            string work = Settings();
            Work.File(work, "p1.txt", 10);
            Work.File(work, "p2.txt", 20);
            using (Ui ui = new Ui())
            {
                OpenFileDialog dialog = Work.Get<OpenFileDialog>(ui.Form, "openFileDialog");
                dialog.InitialDirectory = work;
                // When the dialog opens, two quoted names are typed and Open is clicked, so both
                // files are picked from InitialDirectory.
                ui.Modals.Handle = form =>
                {
                    ((ComboBox)Field("fileNameComboBox").GetValue(dialog)).Text = "\"p1.txt\" \"p2.txt\"";
                    ((Button)Field("openSaveButton").GetValue(dialog)).PerformClick();
                    return true;
                };
                // Calls the form's private link handler directly, with null event arguments.
                Work.Call(ui.Form, "linkSelect_LinkClicked", ui.Form, null);
                Assert.Equal("Done", ui.Statuses.Last());
            }
            Assert.Equal(10, new FileInfo(server.Uploaded("p1.txt")).Length);
            Assert.Equal(20, new FileInfo(server.Uploaded("p2.txt")).Length);
        }

        [Fact]
        public void AnUnregisteredCopySkipsFilesOver500KB()
        {
            string work = Settings();
            // 500 KB is 512000 bytes, so big.bin is one byte over the limit while limit.bin sits
            // exactly on it and is still allowed.
            string big = Work.File(work, "big.bin", 500 * 1024 + 1), limit = Work.File(work, "limit.bin", 500 * 1024);
            using (Ui ui = new Ui())
            {
                ui.Drop(big, limit);
                // Only the first 30 characters of the message are fixed by the test.
                Assert.Equal("Non-registered copy: This copy", ui.Modals.Messages.Single().Substring(0, 30));
                Assert.Equal("Done", ui.Statuses.Last());
            }
            Assert.False(File.Exists(server.Uploaded("big.bin")));
            Assert.Equal(500 * 1024, new FileInfo(server.Uploaded("limit.bin")).Length);
        }

        [Fact]
        public void AbortStopsTheUploadAfterTheCurrentChunk()
        {
            string work = Settings();
            // first.bin is large enough to need several chunks, so an abort on its first progress
            // status can take effect mid-file.
            string first = Work.File(work, "first.bin", 400000), second = Work.File(work, "second.bin", 10);
            using (Ui ui = new Ui())
            {
                ui.OnStatus = status =>
                {
                    if (status.StartsWith("Uploading first.bin... ("))
                    {
                        Work.Call(ui.Form, "pictAbort_Click", ui.Form, EventArgs.Empty);
                    }
                };
                ui.Drop(first, second);
                // Only one progress status appears for first.bin, so the upload stops right after
                // the chunk during which Abort was clicked.
                Assert.Single(ui.Statuses, s => s.StartsWith("Uploading first.bin... ("));
                Assert.Equal(new[] { "FTP Maker: FTP Aborted by user request" }, ui.Modals.Messages);
                Assert.Equal("Aborted", ui.Statuses.Last());
            }
            Assert.False(File.Exists(server.Uploaded("second.bin")));
        }

        [Fact]
        public void TimeLeftShowsOnceASecondWhileAFileGoesUp()
        {
            string work = Settings();
            string file = Work.File(work, "slow.bin", 100000);
            using (Ui ui = new Ui())
            {
                ToolStripStatusLabel timeLeft = Work.Get<ToolStripStatusLabel>(ui.Form, "toolStripTimeLeft");
                List<string> shown = new List<string>();
                timeLeft.TextChanged += delegate { shown.Add(timeLeft.Text); };
                ui.OnStatus = status =>
                {
                    // Sleeping on progress statuses slows the upload until two estimates have
                    // appeared, giving the once-a-second display time to fire.
                    if (status.StartsWith("Uploading slow.bin... (") && shown.Count < 2)
                    {
                        Assert.True(timeLeft.Available);
                        Thread.Sleep(300);
                    }
                };
                ui.Drop(file);
                Assert.NotEmpty(shown);
                // Minutes are optional, while seconds always have two digits.
                Assert.All(shown, text => Assert.Matches(@"^Time left: (\d+m )?\d\ds$", text));
                Assert.False(timeLeft.Available);
            }
        }

        [Fact]
        public void ErrorsAreShownAndTheNextDropStillWorks()
        {
            // Each case pairs a setting with the start of the expected message: 530 for a wrong
            // password, 550 for a missing folder, and an empty string for an unused port, where
            // only the prefix is checked.
            foreach (string[] setting in new[] {
                new[] { "ftp_pwd=wrong", "530" }, new[] { "ftp_dir=missing", "550" },
                new[] { "ftp_serv=127.0.0.1:" + FtpServer.FreePort(), "" } })
            {
                string work = Settings(setting[0]);
                string file = Work.File(work, "e.txt", 10);
                using (Ui ui = new Ui())
                {
                    ui.Drop(file);
                    Assert.StartsWith("FTP Uploader: " + setting[1], ui.Modals.Messages.Single());
                    Assert.Contains("FTP Error", ui.Statuses);
                    Assert.Equal("Done with errors", ui.Statuses.Last());
                    if (setting[0] == "ftp_dir=missing")
                    {
                        Directory.CreateDirectory(Path.Combine(server.Root, "missing"));
                        // The same form is reused after the error, which shows that a failed batch
                        // leaves it ready for the next drop.
                        ui.Drop(file);
                        Assert.True(File.Exists(Path.Combine(server.Root, "missing", "e.txt")));
                        Assert.Equal("Done", ui.Statuses.Last());
                    }
                }
            }
        }

        [Fact]
        public void TimeLeftIsTheRemainderOverTheAverageDropPerRead()
        {
            UploadTimeLeft timeLeft = new UploadTimeLeft();
            List<string> estimates = new List<string>();
            foreach (long remaining in new long[] { 800000, 700000, 600000, 500000 })
            {
                timeLeft.BytesRemaining = remaining;
                estimates.Add(timeLeft.GetRemainingSeconds());
            }
            // After the first reading, each read drops 100000 bytes, so for example 700000 /
            // 100000 gives 7 seconds, shown as 07s.
            Assert.Equal(new[] { "50s", "07s", "06s", "05s" }, estimates);
            // 3725 seconds is 3600 + 120 + 5, so 1 hour, 2 minutes and 5 seconds. Only the seconds
            // are padded to two digits.
            Assert.Equal("1h 2m 05s", Work.Call(typeof(UploadTimeLeft), "ToTimeString", 3725));
        }

        [Fact]
        public void ZipNamesFollowTheZipSettingAndThePrefix()
        {
            foreach (string[] setting in new[] {
                new[] { "compress=0", @"^docs\.zip$" },
                new[] { "compress=1", @"^FTPMaker_\d{8}_\d{6}\.zip$" },
                new[] { "compress=1\nprefix=team_", @"^team_\d{8}_\d{6}\.zip$" } })
            {
                Settings(setting[0]);
                using (Ui ui = new Ui())
                {
                    // The path need not exist. Without zip-everything the name is the folder's,
                    // and otherwise it is the prefix (FTPMaker by default) plus date and time.
                    Assert.Matches(setting[1], (string)Work.Call(ui.Form, "GetDirectoryZipName", Path.Combine("x", "docs")));
                }
            }
        }
    }
}
