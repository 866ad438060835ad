/*
 * Loads the uploader's settings from one of two text files in the current directory: an XML file
 * of key elements, or an INI file of name=value lines. Either reader turns its file into a
 * NameValueCollection. ReadValues then copies the known keys into fields, trims the FTP connection
 * strings, maps "1" flags to booleans and gathers the three list settings through
 * ReadExcludedValues. When the XML file is absent and the INI file yields no keys, ReadValues
 * returns whatever ReadEncryptedValues returns. The read-only properties just expose the fields,
 * so they only carry settings after ReadValues has run.
 */
using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Specialized;

namespace FTPMakerClient
{
    /// <summary>
    /// Class to read configuration on the files produced by FTP Maker Standard
    /// </summary>
    public partial class ConfigValues
    {
        /// <summary>
        /// Both names are relative, so they are resolved against the process's current directory.
        /// </summary>
        const string FTPUPLOADER_XML = "ftpuploader.xml";
        const string FTPUPLOADER_INI = "ftpuploader.ini";
        string user, password, server, directory;
        bool zipBefore, passiveMode, showAddress, deleteAfter;
        string customPrefix;
        bool registered;
        System.Globalization.CultureInfo invariantCulture;
        private string[] excludedFiles;
        private string[] excludedFolders;
        private string[] deleteAfterFiles;
        private string configurationFile;

        /// <summary>
        /// Key prefixes for the list settings; ReadExcludedValues appends 0 to each, giving keys
        /// such as excl_files_0.
        /// </summary>
        const string EXCLUDED_FILES_PREFIX = "excl_files_";
        const string EXCLUDED_FOLDERS_PREFIX = "excl_folder_";
        const string DELETE_AFTER_PREFIX = "delete_after_";

        /// <summary>
        /// Returns an empty collection, not null, when the INI file is missing; ReadValues then
        /// sees a count of 0 and falls back to the encrypted source.
        /// </summary>
        private NameValueCollection ReadFromIni()
        {
            NameValueCollection col = new NameValueCollection();
            if (!File.Exists(FTPUPLOADER_INI))
            {
                return col;
            }
            // Read from INI file
            StreamReader reader = new StreamReader(FTPUPLOADER_INI, true);
            string l;
            int idx;
            // read file
            while ((l = reader.ReadLine()) != null)
            {
                // Lines without '=' are skipped. The name is everything before the first '=' and
                // the value everything after it, untrimmed, so 'ftp_pwd=a=b' stores 'a=b' under
                // 'ftp_pwd'.
                idx = l.IndexOf('=');
                if (idx != -1)
                {                    
                    // the prop name is the text before the first '='
                    string propertyName = l.Substring(0, idx);
                    string propValue = l.Substring(idx + 1);

                    // The three prefix branches store the pair exactly as the general case at the
                    // end does.
                    if (propertyName.StartsWith(EXCLUDED_FILES_PREFIX, StringComparison.OrdinalIgnoreCase))
                    {
                        col[propertyName.ToLower()] = propValue;
                        continue;
                    }

                    if (propertyName.StartsWith(EXCLUDED_FOLDERS_PREFIX, StringComparison.OrdinalIgnoreCase))
                    {
                        col[propertyName.ToLower()] = propValue;
                        continue;
                    }

                    if (propertyName.StartsWith(DELETE_AFTER_PREFIX, StringComparison.OrdinalIgnoreCase))
                    {
                        col[propertyName.ToLower()] = propValue;
                        continue;
                    }

                    // Indexer assignment replaces any earlier value, so a name repeated in the
                    // file keeps the value from its last line.
                    col[propertyName.ToLower()] = propValue;
                }
            }
            reader.Close();
            return col;
        }

        /// <summary>
        /// Resets the connection fields, flags and lists first. Returns true whenever the XML file
        /// exists, even with no keys, but for the INI file only when at least one key was read.
        /// Without either, the encrypted file decides.
        /// </summary>
        public bool ReadValues()
        {
            // Holds whether a text source supplied settings; on that path it is also the return
            // value.
            bool result = false;
            // Initialize
            server = user = password = directory = null;
            zipBefore = passiveMode = showAddress = false;
            deleteAfter = false;

            excludedFiles = null;
            excludedFolders = null;
            deleteAfterFiles = null;

            NameValueCollection col;
            // Once the XML file exists, the INI file is not read at all.
            if (File.Exists(FTPUPLOADER_XML))
            {
                col = ReadFromXml(FTPUPLOADER_XML);
                result = true;
            }
            else
            {
                col = ReadFromIni();
                if (col != null && col.Count > 0)
                {
                    result = true;
                }
            }

            if (!result)
            {
                // Neither file gave settings: the encrypted file is the last source.
                return ReadEncryptedValues();
            }

            if (col != null)
            {
                #region ftp access parameters

                // Each connection value is trimmed only when present. A missing key leaves the
                // field null, which FtpDestination and UploaderForm test for.
                user = col["ftp_user"];
                if (user != null)
                {
                    user = user.Trim();
                }

                password = col["ftp_pwd"];
                if (password != null)
                {
                    password = password.Trim();
                }

                server = col["ftp_serv"];
                if (server != null)
                {
                    server = server.Trim();
                }

                directory = col["ftp_dir"];
                if (directory != null)
                {
                    directory = directory.Trim();
                }
                #endregion

               
                // A missing key reads as false. Numeric text is compared with the value of
                // always_1. Any other text is parsed as a zipMode name, and an unknown name throws
                // out of ReadValues.
                String zipValue = col["compress"];
                try
                {
                    // Examples: compress=1 gives true, compress=0 or 2 gives false, and
                    // compress=always fails int.Parse and goes through Enum.Parse.
                    zipBefore = zipValue != null && int.Parse(zipValue) == (int)zipMode.always_1;
                }
                catch (FormatException)
                {
                    // Enum.Parse here is case-sensitive: 'always' and 'always_1' both give true
                    // because the two names share the value 1, while 'Always' throws
                    // ArgumentException.
                    zipBefore = ((zipMode)Enum.Parse(typeof(zipMode), zipValue) == zipMode.always);
                }


                // Flags are true only for the exact text '1'. Values are not trimmed here, so
                // 'true', '1 ' or a missing key all give false.
                passiveMode = col["pasmode"] == "1";
                showAddress = col["showaddr"] == "1";
                // Kept untrimmed and possibly null; GetDirectoryZipName in UploaderForm checks for
                // both null and empty before using it.
                customPrefix = col["prefix"];
                registered = ((string)(col["registr"]) == "1");
                deleteAfter = col["delafter"] == "1";

                // invariant culture
                invariantCulture = System.Globalization.CultureInfo.InvariantCulture;

                // Each list is null when its key is absent; ToString and any other reader must
                // allow for that.
                excludedFiles = ReadExcludedValues(col, EXCLUDED_FILES_PREFIX);
                excludedFolders = ReadExcludedValues(col, EXCLUDED_FOLDERS_PREFIX);
                deleteAfterFiles = ReadExcludedValues(col, DELETE_AFTER_PREFIX);
            }
            return result;
        }

        /// <summary>
        /// readExcludedValues
        /// </summary>
        /// <returns></returns>
        private string[] ReadExcludedValues(NameValueCollection col, string propertyPrefix)
        {
            string[] ret = null;

            int occurency = 0;
            // Looks up only the key ending in 0: both branches break, so the loop body runs once.
            while (true)
            {
                String excludedFilesKey = propertyPrefix + occurency.ToString();
                string excludedStuff = col[excludedFilesKey];
                if (excludedStuff == null)
                {
                    break;
                }
                else
                {
                    excludedStuff = excludedStuff.Trim();
                    // Only the ends of the whole value are trimmed before the split, and empty
                    // pieces are kept, so 'a.txt; b.txt;' gives 'a.txt', ' b.txt' and an empty
                    // string.
                    if (excludedStuff.Contains(";"))
                    {
                        ret = excludedStuff.Split(';');
                    }
                    else
                    {
                        ret = new string[1];
                        ret[0] = excludedStuff;
                    }
                    break;
                }
            }
            // Null when the key is missing, otherwise an array of at least one item.
            return ret;
        }

        /// <summary>
        /// Read Xml so as to retrieve the content
        /// </summary>
        private NameValueCollection ReadFromXml(String configXML)
        {
            XmlTextReader r = new XmlTextReader(configXML);
            // A null resolver stops external resources referenced by the document from being
            // resolved while reading.
            r.XmlResolver = null;
            r.WhitespaceHandling = WhitespaceHandling.All;
            NameValueCollection col = new NameValueCollection();
            string nodeName = null;
            string nodeValue = null;
            // A key element only sets the current name, so its own value attribute is ignored. A
            // value is taken from the next non-key node that carries a value attribute and is
            // stored under the last name seen, or under a null name if none has been seen yet. For
            // example, a key element named ftp_user containing an item element whose value is x
            // stores x under ftp_user.
            while (r.Read())
            {
                if (r.NodeType == XmlNodeType.Element
                    && String.Equals(r.Name, "key", StringComparison.OrdinalIgnoreCase))
                {
                    if (r.GetAttribute("name") != null)
                    {
                        nodeName = r.GetAttribute("name");
                    }
                }
                else if (r.GetAttribute("value") != null)
                {
                    nodeValue = r.GetAttribute("value");
                    // Add appends instead of replacing, so a name given two values reads back as
                    // both values joined by a comma.
                    col.Add(nodeName, nodeValue);
                }
            }
            r.Close();
            return col;
        }


        #region Properties

        /// <summary>
        /// Username
        /// </summary>
        public string User
        {
            get { return user; }
        }

        /// <summary>
        /// Password
        /// </summary>
        public string Password
        {
            get { return password; }
        }

        /// <summary>
        /// Server URI
        /// </summary>
        public string Server
        {
            get { return server; }
        }

        /// <summary>
        /// Directory to be opened after connection
        /// </summary>
        public string Directory
        {
            get { return directory; }
        }

        /// <summary>
        /// Zip files before uploading
        /// </summary>
        public bool ZipBefore
        {
            get { return zipBefore; }
        }

        /// <summary>
        /// Enter FTP passive mode
        /// </summary>
        public bool PassiveMode
        {
            get { return passiveMode; }
        }

        /// <summary>
        /// Show FTP address in the main form
        /// </summary>
        public bool ShowAddress
        {
            get { return showAddress; }
        }

        /// <summary>
        /// Delete source files after uploading
        /// </summary>
        public bool DeleteAfter
        {
            get { return deleteAfter; }
        }

        /// <summary>
        /// The raw prefix text, which may contain the tags that BuildCustomPrefixString in
        /// UploaderForm replaces.
        /// </summary>
        public string CustomPrefix
        {
            get { return customPrefix; }
        }

        public override string ToString()
        {
            // ZipBefore is written both as a bool and as 1 or 0, for example 'ZipBefore=True 1'.
            string ret = "User=" + user + "\n" +
                "Password=" + password + "\n" +
                "Server=" + server + "\n" +
                "Directory=" + directory + "\n" +
                "ZipBefore=" + zipBefore + " " + (zipBefore ? 1 : 0) + " \n" +
                "CustomPrefix=" + CustomPrefix + "\n" +
                "PassiveMode=" + passiveMode + "\n" +
                "ShowAddress=" + showAddress + "\n" +
                "Registered=" + registered + "\n" +
                "DeleteAfter=" + deleteAfter + "\n" +
                "FtpDestination=" + FtpDestination + "\n";

            // Each list adds one line per entry, and a null list adds none.
            string[] ea = excludedFiles;
            if (ea != null)
            {
                foreach (string e in ea)
                {
                    ret += "ExcludedFile=" + e + "\n";
                }
            }
            ea = excludedFolders;
            if (ea != null)
            {
                foreach (string e in ea)
                {
                    ret += "ExcludedFolder=" + e + "\n";
                }
            }

            ea = deleteAfterFiles;
            if (ea != null)
            {
                foreach (string e in ea)
                {
                    ret += "DeleteAfterFile=" + e + "\n";
                }
            }
            return ret;
        }

        /// <summary>
        /// Whether the copy-of-FTP-Maker is registered or not
        /// </summary>
        public bool Registered
        {
            get { return registered; }
        }

        /// <summary>
        /// Computes the ftp path used as a destination folder for the uploaded files.
        /// </summary>
        public string FtpDestination
        {
            get
            {
                string ret = "ftp://" + server;
                if (directory != null)
                {
                    ret += "/" + directory;
                }
                return ret;
            }

        }

        #endregion
    }

    /// <summary>
    /// Values of the compress setting that zip before uploading.
    /// </summary>
    internal enum zipMode { always_1 = 1, always = 1 };
}
