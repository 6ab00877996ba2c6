using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using DeviceManager.communication.connection;
using DeviceManager.remotedesktop.filetransfer;
using DeviceManager.remotedesktop.messages;
using Plugin.communication;
using Plugin.device;
using STHLogging;
using STHTransportServerControl;

namespace DeviceManager.remotedesktop {

  /// <summary>
  /// Shares this Device Manager with a remote client over the transport server: logs in there (transportserver.ini in
  /// the app dir) and serves each channel a client opens to it, on the channel's own thread, until disconnect().
  ///
  /// Wire format: the frames of Plugin.communication.MessageCoder (TransportserverConnection carries them), the frame's id
  /// being the action id of a message class; numbers little-endian (NumberConvert). Request -> answer:
  /// - INFO (1), no data -> INFO, the DesktopInfoMessage of the primary screen.
  /// - SETUP (10), a DesktopSetupMessage -> SETUP, the DesktopSetupMessage in force: bits per pixel 8, 16, 24 or 32,
  ///   resolution ORGINAL, HALF or QUARTER; other values are not taken. A channel starts at 32 and ORGINAL.
  /// - SCREENSHOT (11) / DIFF (12), no data -> a reply stream of the same id: the screen at the set resolution in the
  ///   plainest encoding, raw pixels: width u16, height u16, then strips of rows: y u16, rows u16, rows * width pixels
  ///   (32: B G R A, 24: B G R, 16: RGB565 u16, 8: RGB332). SCREENSHOT sends the whole image as one strip, DIFF the strips
  ///   of STRIP_ROWS rows that differ from the last image sent on the channel. Then MOVE (100), a ClientMouseMessage:
  ///   the cursor, in pixels of the image.
  /// - KEY_DOWN (50) / KEY_UP (51), a KeyboardMessage (a Windows virtual key); MOVE (70), a MouseMoveMessage (pixels of the
  ///   image); PRESSED (71) / UNPRESSED (72), a MousePressMessage; WHEEL (73), a MouseWheelMessage (120 a notch)
  ///   -> no answer: the input is injected.
  /// The file message classes leave their payload unmodelled (SIZE 0): it goes in the plainest form, UTF-8 text.
  /// - GET_DRIVE_INFO (150), no data -> a reply stream: a line per ready drive, its root ("C:\").
  /// - GET_DIRECTORY_STRUCTURE (151), a path -> a reply stream: a line per subfolder, its name.
  /// - GET_DIRECTORY_CONTENT (152), a path -> a reply stream: a line per entry, "D\tname" (folder) or "F\tname\tsize" (file).
  ///   A folder that cannot be read gives no lines.
  /// - CREATE_FOLDER (153) / DELETE_FILE_OR_FOLDER (154), a path; RENAME_FILE_OR_FOLDER (155), the path, '\n', the new
  ///   path -> the same id, one byte: 1 done, 0 failed. Inside the program dir they go through FileOpBroker.
  /// A reply stream goes in frames of the same id of at most 65535 bytes each and ends with a frame without data.
  /// </summary>
  public class RemoteDesktop {

    /// <summary>The application this Device Manager logs in as at the transport server.</summary>
    internal const string APPLICATION = "RemoteDesktop";
    private const int STRIP_ROWS = 16;
    private const int MAX_FRAME = 0xFFFF; // bytes of data in a frame (MessageCoder's length is 16 bits)
    private static readonly int[] BITS_PER_PIXEL = { 8, 16, 24, 32 };

    /// <summary>What a channel has set up, and the image it was sent last.</summary>
    private class Session {
      public int bitsperpixel = 32;
      public int resolution = (int)DesktopSetupMessage.RESOLUTION.ORGINAL;
      public int[] image;
    }

    private readonly List<Stream> channels = new List<Stream>();
    private readonly object brokerLock = new object();
    private TransportServerControl control;
    private FileOpBroker broker;

    public bool IsRunning { get; private set; }

    /// <summary>Logs in at the transport server; the login runs on and may fail, which ends IsRunning.</summary>
    public void connect() {
      if (IsRunning) {
        return;
      }
      TransportServerConfig config = TransportServerConfig.load(Path.Combine(ApplicationData.ApplicationPath, "transportserver.ini"));
      if (config == null || !config.Valid) {
        Log.logError("Remote desktop: no valid transportserver.ini in " + ApplicationData.ApplicationPath);
        return;
      }
      TransportServerControl control = new TransportServerControl(config.Server, config.Port);
      control.ControlData.Application = APPLICATION;
      control.ControlData.Description = ApplicationData.WindowName;
      control.ControlData.UserName = config.Username;
      control.ControlData.Password = config.Password;
      control.ConnectionChanged += OnConnectionChanged;
      control.ChannelConnectionHandler += OnChannel;
      lock (channels) {
        this.control = control;
        IsRunning = true;
      }
      control.connect();
    }

    /// <summary>Logs out and closes the channels and the file broker.</summary>
    public void disconnect() {
      TransportServerControl control;
      lock (channels) {
        control = this.control;
        this.control = null;
        IsRunning = false;
        channels.ForEach(channel => channel.Close());
      }
      control?.disconnect();
      lock (brokerLock) {
        broker?.Dispose();
        broker = null;
      }
    }

    public void dispose() {
      disconnect();
    }

    /// <summary>The primary screen's size, bits per pixel and dpi. Windows only.</summary>
    protected virtual DesktopInfoMessage readScreenInfo() {
      return DesktopNative.screenInfo();
    }

    /// <summary>The pixels of the screen's top left width x height, 0xAARRGGBB, rows top down. Windows only.</summary>
    protected virtual int[] captureScreen(int width, int height) {
      return DesktopNative.capture(width, height);
    }

    /// <summary>The cursor, in pixels of the screen. Windows only.</summary>
    protected virtual void readCursor(out int x, out int y) {
      DesktopNative.cursor(out x, out y);
    }

    private void OnConnectionChanged(object sender, TransportServerControl.ConnectionChangedEventArgs e) {
      if (e.State == TransportServerControl.ConnectionState.CONNECTING || e.State == TransportServerControl.ConnectionState.CONNECTED) {
        return;
      }
      lock (channels) {
        if (sender == control) {
          Log.logError("Remote desktop: transport server connection " + e.State);
          control = null;
          IsRunning = false;
        }
      }
    }

    /// <summary>Serves a channel until it closes (the channel's own thread).</summary>
    private void OnChannel(object sender, TransportServerControl.ChannelHandlerEventArgs e) {
      lock (channels) {
        if (sender != control) {
          return;
        }
        channels.Add(e.Channel.Stream);
      }
      e.Handled = true;
      try {
        TransportserverConnection connection = new TransportserverConnection(e.Channel, e.Channel.ClientID);
        Session session = new Session();
        for (Message message = connection.readMessage(false); message != null; message = connection.readMessage(false)) {
          answer(connection, session, message);
        }
      }
      catch (Exception ex) {
        Log.logError("Remote desktop channel of " + e.Channel.ClientID + ": " + ex.Message);
      }
      finally {
        lock (channels) {
          channels.Remove(e.Channel.Stream);
        }
      }
    }

    private void answer(IDeviceCommunication connection, Session session, Message message) {
      byte id = message.messageID;
      byte[] data = message.data ?? new byte[0];
      switch (id) {
        case DesktopInfoMessage.INFO:
          send(connection, id, readScreenInfo().getBuffer());
          break;
        case DesktopSetupMessage.SETUP:
          DesktopSetupMessage setup = new DesktopSetupMessage(data);
          if (BITS_PER_PIXEL.Contains(setup.bitsperpixel) && setup.resolution <= (int)DesktopSetupMessage.RESOLUTION.QUARTER) {
            session.bitsperpixel = setup.bitsperpixel;
            session.resolution = setup.resolution;
            session.image = null;
          }
          send(connection, id, new DesktopSetupMessage() { bitsperpixel = session.bitsperpixel, resolution = session.resolution }.getBuffer());
          break;
        case DesktopMessage.SCREENSHOT:
        case DesktopMessage.DIFF:
          sendStream(connection, id, encodeScreen(session, id == DesktopMessage.DIFF));
          readCursor(out int x, out int y);
          send(connection, ClientMouseMessage.MOVE, new ClientMouseMessage() { x = x >> session.resolution, y = y >> session.resolution }.getBuffer());
          break;
        case KeyboardMessage.KEY_DOWN:
        case KeyboardMessage.KEY_UP:
          DesktopNative.key(new KeyboardMessage(data).keycode, id == KeyboardMessage.KEY_UP);
          break;
        case MouseMoveMessage.MOVE:
          MouseMoveMessage move = new MouseMoveMessage(data);
          DesktopInfoMessage screen = readScreenInfo();
          DesktopNative.mouseMove(move.x << session.resolution, move.y << session.resolution, (int)screen.width, (int)screen.height);
          break;
        case MousePressMessage.PRESSED:
        case MousePressMessage.UNPRESSED:
          DesktopNative.mouseButton(new MousePressMessage(data).button, id == MousePressMessage.UNPRESSED);
          break;
        case MouseWheelMessage.WHEEL:
          DesktopNative.wheel(new MouseWheelMessage(data).scroll);
          break;
        case FileTransferDriveMessage.GET_DRIVE_INFO:
        case FileTransferStructureMessage.GET_DIRECTORY_STRUCTURE:
        case FileTransferContentMessage.GET_DIRECTORY_CONTENT:
          sendStream(connection, id, Encoding.UTF8.GetBytes(string.Concat(list(id, Encoding.UTF8.GetString(data)).Select(line => line + "\n"))));
          break;
        case FileTransferMessage.CREATE_FOLDER:
        case FileTransferMessage.DELETE_FILE_OR_FOLDER:
        case FileTransferMessage.RENAME_FILE_OR_FOLDER:
          send(connection, id, new byte[] { (byte)(change(id, Encoding.UTF8.GetString(data).Split('\n')) ? 1 : 0) });
          break;
      }
    }

    /// <summary>The image of the screen at the session's resolution and bits per pixel (see the wire format above).</summary>
    private byte[] encodeScreen(Session session, bool diff) {
      DesktopInfoMessage info = readScreenInfo();
      int screenWidth = (int)info.width;
      int[] screen = captureScreen(screenWidth, (int)info.height);
      int scale = 1 << session.resolution;
      int width = screenWidth / scale, height = (int)info.height / scale;
      int[] image = new int[width * height];
      for (int y = 0; y < height; y++) {
        for (int x = 0; x < width; x++) {
          image[y * width + x] = screen[y * scale * screenWidth + x * scale];
        }
      }
      int[] last = diff && session.image != null && session.image.Length == image.Length ? session.image : null;
      session.image = image;

      MemoryStream stream = new MemoryStream();
      writeUInt16(stream, width);
      writeUInt16(stream, height);
      int rows = diff ? STRIP_ROWS : height;
      for (int top = 0; top < height; top += rows) {
        int start = top * width, count = Math.Min(rows, height - top) * width;
        if (last != null && Enumerable.Range(start, count).All(i => last[i] == image[i])) {
          continue;
        }
        writeUInt16(stream, top);
        writeUInt16(stream, count / width);
        for (int i = start; i < start + count; i++) {
          writePixel(stream, image[i], session.bitsperpixel);
        }
      }
      return stream.ToArray();
    }

    private static void writeUInt16(Stream stream, int value) {
      stream.Write(NumberConvert.toBufferUInt16(value), 0, 2);
    }

    private static void writePixel(Stream stream, int argb, int bitsperpixel) {
      int r = (argb >> 16) & 0xFF, g = (argb >> 8) & 0xFF, b = argb & 0xFF;
      switch (bitsperpixel) {
        case 8:
          stream.WriteByte((byte)((r & 0xE0) | ((g & 0xE0) >> 3) | (b >> 6)));
          break;
        case 16:
          writeUInt16(stream, ((r >> 3) << 11) | ((g >> 2) << 5) | (b >> 3));
          break;
        default:
          stream.WriteByte((byte)b);
          stream.WriteByte((byte)g);
          stream.WriteByte((byte)r);
          if (bitsperpixel == 32) {
            stream.WriteByte((byte)(argb >> 24));
          }
          break;
      }
    }

    /// <summary>The lines of a drive, folder or content listing; none where the folder cannot be read.</summary>
    private static List<string> list(byte id, string path) {
      try {
        switch (id) {
          case FileTransferDriveMessage.GET_DRIVE_INFO:
            return DriveInfo.GetDrives().Where(drive => drive.IsReady).Select(drive => drive.Name).ToList();
          case FileTransferStructureMessage.GET_DIRECTORY_STRUCTURE:
            return Directory.GetDirectories(path).Select(Path.GetFileName).ToList();
          default:
            return new DirectoryInfo(path).GetFileSystemInfos().Select(entry => entry is FileInfo file ? "F\t" + file.Name + "\t" + file.Length : "D\t" + entry.Name).ToList();
        }
      }
      catch (Exception ex) {
        Log.logError("Remote desktop: listing " + path + ": " + ex.Message);
        return new List<string>();
      }
    }

    /// <summary>Creates, deletes or renames; inside the program dir through the file broker.</summary>
    private bool change(byte id, string[] paths) {
      BrokerRequest request = new BrokerRequest() {
        Op = id == FileTransferMessage.CREATE_FOLDER ? BrokerOp.CreateFolder : id == FileTransferMessage.DELETE_FILE_OR_FOLDER ? BrokerOp.Delete : BrokerOp.Rename,
        Path = paths[0],
        Path2 = paths.Length > 1 ? paths[1] : null
      };
      try {
        if (isInProgramDir(request.Path) || (request.Path2 != null && isInProgramDir(request.Path2))) {
          return fileBroker().send(request).Success;
        }
        // Elsewhere the broker's own operations run here, confined to the path's drive.
        BrokerResponse response = new BrokerResponse();
        FileBrokerServer.execute(request, Path.GetPathRoot(Path.GetFullPath(request.Path)), null, response);
        return response.Success;
      }
      catch (Exception ex) {
        Log.logError("Remote desktop: " + request.Op + " " + request.Path + ": " + ex.Message);
        return false;
      }
    }

    private static bool isInProgramDir(string path) {
      string root = Path.GetFullPath(ApplicationData.ApplicationPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
      return (Path.GetFullPath(path) + Path.DirectorySeparatorChar).StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    private FileOpBroker fileBroker() {
      lock (brokerLock) {
        if (broker == null) {
          broker = FileOpBroker.start();
        }
        return broker;
      }
    }

    private static void sendStream(IDeviceCommunication connection, byte id, byte[] data) {
      for (int offset = 0; offset < data.Length; offset += MAX_FRAME) {
        byte[] frame = new byte[Math.Min(MAX_FRAME, data.Length - offset)];
        Buffer.BlockCopy(data, offset, frame, 0, frame.Length);
        send(connection, id, frame);
      }
      send(connection, id, null);
    }

    private static void send(IDeviceCommunication connection, byte id, byte[] data) {
      if (!connection.sendMessage(id, data)) {
        throw new IOException("The remote desktop channel is closed");
      }
    }
  }
}
