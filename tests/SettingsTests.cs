/*
 * Checks that ConfigValues reads the same settings from an INI file, an XML file or an
 * AES-encrypted fcv.dat, and that the form reacts to them. Each test builds a fresh working folder
 * through Work.Folder, writes the settings files into it, and then reads them with ConfigValues or
 * starts the form through Ui. Settings are compared through ConfigValues.ToString, so two sources
 * count as equal when that text matches. Message boxes are captured by Modals rather than shown.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace FTPMakerClient.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Holds every basic setting once, and each line has exactly one '=', so the first test can
        /// split it into name and value pairs.
        /// </summary>
        const string INI = "ftp_serv=h:21\nftp_user=u\nftp_pwd=p\nftp_dir=d\ncompress=1\npasmode=1\nshowaddr=1\nprefix=x_";

        static ConfigValues Read(params string[] namesAndTexts)
        {
            // Arguments alternate between file name and file text, and the files land in the new
            // working folder that relative paths such as fcv.dat resolve against.
            Work.Folder(namesAndTexts);
            // ReadValues succeeds here even though no fcv.dat exists, because it falls back to the
            // XML or INI file.
            ConfigValues values = new ConfigValues("fcv.dat");
            Assert.True(values.ReadValues());
            return values;
        }

        /// <summary>
        /// Reads settings from a new working folder's fcv.dat, encrypted as the Encryptor stand-in's
        /// top comment says; argument is what the program is started with.
        /// </summary>
        static ConfigValues ReadEncrypted(string xml, string argument)
        {
            Work.Folder();
            using (Aes aes = Aes.Create())
            {
                // Parses the 64 hex characters two at a time into a 32-byte AES key.
                aes.Key = Enumerable.Range(0, 32).Select(i => Convert.ToByte(
                    "8d8cdc94984a86e97da6e1998989a50828b2c9385ec1cc26dec88170d13ea802".Substring(2 * i, 2), 16)).ToArray();
                byte[] plain = Encoding.UTF8.GetBytes(xml);
                // Aes.Create defaults to CBC with PKCS7 padding, so the ciphertext is padded to
                // whole 16-byte blocks.
                byte[] data = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                // The file layout is the random IV followed by the ciphertext.
                File.WriteAllBytes("fcv.dat", aes.IV.Concat(data).ToArray());
            }
            ConfigValues values = new ConfigValues(argument);
            Assert.True(values.ReadValues());
            return values;
        }

        [Fact]
        public void TheThreeSettingsFilesGiveTheSameSettingsAndXmlWins()
        {
            // The INI-only reading is the baseline that the other two sources must reproduce
            // exactly.
            string expected = Read("ftpuploader.ini", INI).ToString();
            string xml = "<s>";
            foreach (string line in INI.Split('\n'))
            {
                string[] pair = line.Split('=');
                // Turns each INI line into a key element whose name is the INI name, for example
                // compress=1 becomes a key named compress with value 1.
                xml += "<key name='" + pair[0] + "'><value value='" + pair[1] + "'/></key>";
            }
            // A conflicting INI is written next to the XML, yet its server and compress values do
            // not show up, so the XML file is the one read.
            Assert.Equal(expected, Read("ftpuploader.xml", xml + "</s>", "ftpuploader.ini", "ftp_serv=other\ncompress=0").ToString());
            // The encrypted XML uses element names instead of INI names and true for the flags.
            Assert.Equal(expected, ReadEncrypted("<c><server>h:21</server><user>u</user><password>p</password><directory>d</directory>"
                + "<zip>true</zip><passive>true</passive><showaddress>true</showaddress><customprefix>x_</customprefix></c>", "fcv.dat").ToString());
        }

        [Fact]
        public void WithoutSettingsTheProgramSaysSoAndEnds()
        {
            Work.Folder();
            using (Modals modals = new Modals())
            {
                bool opened = false;
                // The callback passed to RunProgram never runs, so no form is opened after the
                // single message.
                Ui.RunProgram("fcv.dat", form => opened = true);
                Assert.False(opened);
                Assert.Equal(new[] { "FTP Uploader: Configuration files not found" }, modals.Messages);
            }
        }

        [Fact]
        public void TheAddressLabelShowsTheDestinationOnlyWithShowaddr()
        {
            foreach (string flag in new[] { "1", "0" })
            {
                // The extra showaddr line follows the showaddr=1 already in INI, so the appended
                // flag is the one that decides.
                Work.Folder("ftpuploader.ini", INI + "\nshowaddr=" + flag);
                using (Ui ui = new Ui())
                {
                    Label label = Work.Get<Label>(ui.Form, "lblFtp");
                    // The address text is built from the server and directory whether or not it is
                    // shown.
                    Assert.Equal("ftp://h:21/d", label.Text);
                    Assert.Equal(flag == "1", label.Visible);
                }
            }
        }

        [Fact]
        public void ALogoInTheWorkingFolderReplacesTheBanner()
        {
            // The logo.jpg is unreadable but the valid logo.png is picked without any message.
            string folder = Work.Folder("ftpuploader.ini", INI, "logo.jpg", "not an image");
            using (Bitmap logo = new Bitmap(3, 2))
            {
                logo.Save(Path.Combine(folder, "logo.png"), ImageFormat.Png);
            }
            using (Ui ui = new Ui())
            {
                Assert.Equal(new Size(3, 2), Work.Get<PictureBox>(ui.Form, "pictLogo").Image.Size);
                Assert.Empty(ui.Modals.Messages);
            }
            Work.Folder("ftpuploader.ini", INI, "logo.gif", "not an image");
            using (Ui ui = new Ui())
            {
                // With only an unreadable logo.gif, the picture stays at 1 by 1 and one error
                // message is shown.
                Assert.Equal(new Size(1, 1), Work.Get<PictureBox>(ui.Form, "pictLogo").Image.Size);
                Assert.Equal(new[] { "FTP Uploader: Cannot load logo image" }, ui.Modals.Messages);
            }
        }

        [Fact]
        public void IniLinesAndFlags()
        {
            // The line without '=' and the unknown key x are ignored, the value is cut at the
            // first '=' only (so the password is a=b), and pasmode=true does not turn passive mode
            // on.
            ConfigValues values = Read("ftpuploader.ini",
                "FTP_SERV=first\nno equals sign\nx=1\nftp_serv=h\nftp_pwd=a=b\ncompress=0\npasmode=true\nshowaddr=1");
            Assert.Equal("h", values.Server);
            Assert.Equal("a=b", values.Password);
            Assert.False(values.PassiveMode);
            Assert.True(values.ShowAddress);
            Assert.Null(values.Directory);
            // Without ftp_dir the directory is null and the destination has no trailing slash.
            Assert.Equal("ftp://h", values.FtpDestination);
            // In the encrypted XML the flags behave the other way round from INI: 1 leaves passive
            // mode off while True turns showaddress on.
            values = ReadEncrypted("<c><server>h</server><directory>d</directory><passive>1</passive><showaddress>True</showaddress></c>", null);
            Assert.False(values.PassiveMode);
            Assert.True(values.ShowAddress);
            Assert.Equal("ftp://h/d", values.FtpDestination);
        }

        [Fact]
        public void CompressIsANumberOrAName()
        {
            Assert.True(Read("ftpuploader.ini", "compress=1").ZipBefore);
            Assert.False(Read("ftpuploader.ini", "compress=0").ZipBefore);
            Assert.True(Read("ftpuploader.ini", "compress=always").ZipBefore);
            // A missing compress setting means no zipping.
            Assert.False(Read("ftpuploader.ini", "ftp_serv=h").ZipBefore);
            // An unknown compress word is not ignored and makes reading throw ArgumentException.
            Assert.Throws<ArgumentException>(() => Read("ftpuploader.ini", "compress=sometimes"));
        }

        [Fact]
        public void ExcludedListsAreSplitOnSemicolons()
        {
            string text = Read("ftpuploader.ini", "compress=0\nexcl_files_0= *.tmp;*.bak \nexcl_folder_0=bin").ToString();
            // The spaces around the list are trimmed, and each part becomes its own line in
            // ToString.
            Assert.Contains("ExcludedFile=*.tmp\nExcludedFile=*.bak\nExcludedFolder=bin\n", text);
        }
    }
}
