using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DeviceManager.util {

  public class ManualManager {
  
    public class Item {
      public string text;
    }

    public class SeparatorItem : Item {
    }

    public class ManualItem : Item {
      public string manualFile;
    }

    static List<Item> list = new List<Item>();

    public static void load(String file, String lang) {
      
      if (File.Exists(file)) {
 
        string[] filelines = File.ReadAllLines(file, System.Text.Encoding.Default);

        bool skip = true;
        list.Clear();
        foreach (string fileline in filelines) {

          string line = fileline.Trim();

          if (line.StartsWith("[")) {
            skip = line.Trim('[', ']').ToUpper() != lang.ToUpper();
          }
          else if (line.StartsWith("//") && !skip) {
            SeparatorItem item = new SeparatorItem();
            item.text = line.Substring(2);
            list.Add(item);
          }
          else if (line != "" && !skip) {
            int spos = line.IndexOf(';');
            if (spos != -1) {
              String name = line.Substring(0, spos);
              String mfile = line.Substring(spos+1);
              
              ManualItem item = new ManualItem();
              item.text = name;
              item.manualFile = mfile;
              list.Add(item);
            }
          }
        }       
      }

    }

    public static List<Item> getList() {
      return list;
    }
    
    public static bool isEmpty() {
      return list.Count == 0;
    }
  }
}
