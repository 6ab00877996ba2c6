namespace DeviceManager.remotedesktop {

  /** Shares this Device Manager with a remote client over the transport server. The members the menu calls; issue 8 writes the rest. */
  public class RemoteDesktop {

    public bool IsRunning { get; private set; }

    public void connect() {
    }

    public void disconnect() {
    }

    public void dispose() {
    }
  }
}
