/*
 * Parses an XML string once in the constructor and returns the inner text of the first element
 * with a given tag name, or null if none exists.
 */
using System;
using System.Xml;

namespace FTPMakerClient {
	class ConfigReader {
		XmlDocument xmldoc;

		public ConfigReader(String xmlFileContents) {
			xmldoc = new XmlDocument();
			xmldoc.LoadXml(xmlFileContents);
		}

		public String ReadFromXml(String category) {
			String value = null;
			XmlNodeList nodeList;

			nodeList = xmldoc.GetElementsByTagName(category);
			if (nodeList.Count > 0) {
				value = nodeList[0].InnerText;
			}
			return value;
		}
	}
}
