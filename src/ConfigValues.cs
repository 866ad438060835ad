/*
 * Loads connection settings from an encrypted XML file. The constructor picks the path: the given
 * one, or "fcv.dat" when it is null. ReadEncryptedValues then decrypts that file, parses it, and
 * fills each setting field by tag name.
 */
using System;
using System.Text;
using EncServiceProvider;
using System.IO;

namespace FTPMakerClient {
	partial class ConfigValues {
		const String ENCRYPTED_CONFIG_FILE = "fcv.dat";

		Encryptor enc;

		public ConfigValues(String configFilePath) {
			enc = new Encryptor();

			if (configFilePath != null) {
				configurationFile = configFilePath;
			} else {
				configurationFile = ENCRYPTED_CONFIG_FILE;
			}
		}

		/// <summary>
		/// Returns false and leaves every field unchanged when the file is absent; decryption and
		/// parse errors are not caught here.
		/// </summary>
		bool ReadEncryptedValues() {
			bool success = true;
			FileInfo file = new FileInfo(this.configurationFile);
			if (file.Exists) {
				String xmlContents = enc.Decrypt(this.configurationFile);

				ConfigReader cr = new ConfigReader(xmlContents);
				server = cr.ReadFromXml("server");
				user = cr.ReadFromXml("user");
				password = cr.ReadFromXml("password");
				directory = cr.ReadFromXml("directory");
				// A missing tag yields a null string setting, or false for a flag.
				passiveMode = StringToBool(cr.ReadFromXml("passive"));
				registered = StringToBool(cr.ReadFromXml("registered"));
				showAddress = StringToBool(cr.ReadFromXml("showaddress"));
				zipBefore = StringToBool(cr.ReadFromXml("zip"));
				customPrefix = cr.ReadFromXml("customprefix");
			} else {
				success = false;
			}

			return success;
		}

		/// <summary>
		/// Only "true" in any letter case gives true; anything else, such as "yes" or "1", gives
		/// false.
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
