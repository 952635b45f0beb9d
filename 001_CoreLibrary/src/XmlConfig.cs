/*
 * Reads and writes single string settings in an XML file. Each setting is a setting element with a
 * name attribute and a value child, under a root path. Each call loads the file from disk, and a
 * write saves the whole document back, so no state is kept between calls.
 */
using System;
using System.Xml;

namespace CoreLibrary
{
    public class XmlConfig
    {
        protected static string ReadSettingNode(string xmlPath, string rootNodePath, string settingName)
        {
            XmlDocument document = new XmlDocument();
            // A null resolver stops loading from fetching external resources, such as DTDs, that
            // the file references.
            document.XmlResolver = null;
            document.Load(xmlPath);
            XmlNode valueNode = document.SelectSingleNode(rootNodePath + "/setting[@name='" + settingName + "']/value");
            if (valueNode == null)
            {
                // A missing setting yields null rather than an empty string.
                return null;
            }
            return valueNode.InnerText;
        }

        protected static void WriteSettingNode(string xmlPath, string rootNodePath, string settingName, string value)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(xmlPath);
            XmlNode valueNode = document.SelectSingleNode(rootNodePath + "/setting[@name='" + settingName + "']/value");

            // A new setting is appended under the first node matching rootNodePath and is marked
            // serializeAs String.
            if (valueNode == null)
            {
                XmlElement settingElement = document.CreateElement("setting");
                settingElement.SetAttribute("name", settingName);
                settingElement.SetAttribute("serializeAs", "String");

                XmlElement valueElement = document.CreateElement("value");
                valueElement.InnerText = value;
                settingElement.AppendChild(valueElement);

                document.SelectSingleNode(rootNodePath).AppendChild(settingElement);
            }
            else
            {
                valueNode.InnerText = value;
            }
            document.Save(xmlPath);
        }
    }
}
