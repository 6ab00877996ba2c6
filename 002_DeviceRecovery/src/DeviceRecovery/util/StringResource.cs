/*
 * Loads name-to-text pairs from a language XML file into one shared static dictionary for
 * getString. getResourceString looks names up in DeviceRecoveryInterface.dict instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace DeviceRecovery.util {

  /** implements the gettext interface with XML files.*/
  public class StringResource {
    static System.Collections.Generic.Dictionary<string, string> strings = new Dictionary<string, string>(500);

    public static void load(String language) {
      strings.Clear();
      string xml = ResourceManager.getStringResource("res/lang/" + language + ".xml");
      using(XmlReader reader = XmlReader.Create(new StringReader(xml))) {
        String name = "";
        while(reader.Read()) {
          switch(reader.NodeType) {
          case XmlNodeType.Element:
            name = reader.GetAttribute("name");
            break;
          case XmlNodeType.Text:
            // Text is stored under the name attribute of the last element read, and a literal
            // backslash-n becomes a newline. A repeated or missing name makes Dictionary.Add
            // throw.
            strings.Add(name, reader.Value.Replace("\\n", "\n"));
            break;
          default:
            break;
          }
        }
      }
    }

    /// <summary>
    /// Unknown keys return an empty string.
    /// </summary>
    public static String getString(String res) {
      if(strings.ContainsKey(res)) {
        return strings[res];
      }
      return "";
    }

    public static void clear() {
      strings.Clear();
    }

    public static String getResourceString(String res) {
      object dictObj = DeviceRecoveryInterface.dict[res];
      if(dictObj is string) {
        return (string)dictObj;
      }
      return "";
    }
  }
}
