using System;
using System.Text;
using EncServiceProvider;
using System.IO;

namespace FTPMakerClient {
	/// <summary>
	/// All settings stay null until ReadValues succeeds.
	/// </summary>
	class ConfigValues {
		const String ENCRYPTED_CONFIG_FILE = "fcv.dat";

		String configurationFile;
		Encryptor enc;

		String xmlServer;
		String xmlUser;
		String xmlPassword;
		String xmlDirectory;
		String xmlZip;
		String xmlPassive;
		String xmlRegistered;
		String xmlShowAddress;
		String xmlCustomPrefix;

		public String Server {
			get { return xmlServer; }
		}

		public String User {
			get { return xmlUser; }
		}

		public String Password {
			get { return xmlPassword; }
		}

		public String Directory {
			get { return xmlDirectory; }
		}

		public bool ZipBefore {
			get { return StringToBool(xmlZip); }
		}

		public bool Registered {
			get { return StringToBool(xmlRegistered); }
		}

		public bool PassiveMode {
			get { return StringToBool(xmlPassive); }
		}

		public bool ShowAddress {
			get { return StringToBool(xmlShowAddress); }
		}

		public String CustomPrefix {
			get { return xmlCustomPrefix; }
			set { xmlCustomPrefix = value; }
		}

		public ConfigValues(String configFilePath) {
			enc = new Encryptor();

			if (configFilePath != null) {
				configurationFile = configFilePath;
			} else {
				// A relative name resolves against the current working directory.
				configurationFile = ENCRYPTED_CONFIG_FILE;
			}
		}

		public String FtpDestination {
			get {
				StringBuilder destination = new StringBuilder("ftp://");
				destination.Append(this.Server);
				String dir = this.Directory;
				if (!dir.StartsWith("/")) {
					dir = "/" + dir;
				}
				destination.Append(dir);
				return destination.ToString();
			}
		}

		/// <summary>
		/// Returns false only for a missing file; malformed XML makes LoadXml throw instead. A
		/// missing tag leaves its value null.
		/// </summary>
		public bool ReadValues() {
			bool success = true;
			FileInfo file = new FileInfo(this.configurationFile);
			if (file.Exists) {
				String xmlContents = enc.Decrypt(this.configurationFile);

				ConfigReader cr = new ConfigReader(xmlContents);
				xmlServer = cr.ReadFromXml("server");
				xmlUser = cr.ReadFromXml("user");
				xmlPassword = cr.ReadFromXml("password");
				xmlDirectory = cr.ReadFromXml("directory");
				xmlPassive = cr.ReadFromXml("passive");
				xmlRegistered = cr.ReadFromXml("registered");
				xmlShowAddress = cr.ReadFromXml("showaddress");
				xmlZip = cr.ReadFromXml("zip");
				xmlCustomPrefix = cr.ReadFromXml("customprefix");
			} else {
				success = false;
			}

			return success;
		}

		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("Server = " + xmlServer);
			sb.AppendLine("User = " + xmlUser);
			sb.AppendLine("Directory = " + xmlDirectory);
			sb.AppendLine("Zip = " + xmlZip);
			sb.AppendLine("Passive Mode = " + xmlPassive);
			if (xmlCustomPrefix != null && xmlCustomPrefix.Length > 0) {
				sb.AppendLine("Custom Prefix = " + xmlCustomPrefix);
			}

			return sb.ToString();
		}

		/// <summary>
		/// Only "true" in any letter case gives true; null or any other text gives false.
		/// </summary>
		bool StringToBool(String val) {
			if (val == null) {
				return false;
			}

			bool b = false;

			String s = val.ToLower();
			if (s == "true") {
				b = true;
			}

			return b;
		}
	}
}
