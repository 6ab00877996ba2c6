using System;

namespace DeviceManager {

  public class Version {

    public static int VERSION = 197;
    public Version() {
    }
    
  }
}
