using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Xml;

using STHControls.util;

namespace DeviceManager.util {
  public class StringResource {
    private static Dictionary<String, String> strings = new Dictionary<string, string>();

    public static void load(string language) {
      
      using (XmlReader xr = XmlReader.Create(new StringReader(UITool.getStringResource("res/strings_" + language + ".xml")))) {
        
        String key = "";
        while (xr.Read()) {
          switch (xr.NodeType) {
            case XmlNodeType.Element:
              key = xr.GetAttribute("name");              
              break;

            case XmlNodeType.Text:
              strings.Add(key, xr.Value);
              break;

            default:
              break;
          }
        }

      }
    }
    
    public static String getString(String res) {
      String str = "";
      try {
        str = strings[res];
      }
      catch { }
      return str;
    }
  }

}
