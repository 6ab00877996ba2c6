/*
 * Debug page that shows live status values and device debug text, can start the bootloader, opens
 * the ADC calibration and file-system service pages, and fetches a snapshot of the device display.
 * Device status events are marshalled to the UI thread, where they fill the performance and debug
 * labels and append any accumulated debug output. The display snapshot is read page by page,
 * converted from 16-bit RGB565 to 24-bit RGB and kept in remoteDisplayImage, which the save button
 * copies to the clipboard.
 */
using Plugin;
using STHControls.component;
using STHControls.component.helper;
using R3X_1_0_0.communication;
using R3X_1_0_0.communication.messages;
using R3X_1_0_0.util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace R3X_1_0_0.pages.debug
{
    /// <summary>
    /// Interaction logic for DebugInformation.xaml
    /// </summary>
    public partial class DebugInformation : UserControl, IComponentConnector
    {
        WriteableBitmap remoteDisplayImage;
        IPageSwitch pageSwitch;
        public DebugInformation(IPageSwitch pageSwitch)
        {
            InitializeComponent();
            this.pageSwitch = pageSwitch;

            Loaded += OnLoaded;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first means the device and page-switch handlers are added only once,
            // even if the control is loaded again.
            Loaded -= OnLoaded;
            DeviceInterface.Device.StatusDataAvailable += OnStatusDataAvailable;
            pageSwitch.PageChanged += OnPageChanged;
        }

        private void OnPageChanged(object sender, PageSwitchEventArgs e)
        {
        }

        private void btnBootloader_Click(object sender, RoutedEventArgs e)
        {
            DeviceInterface.Device.sendMessage(DeviceModeMessage.START_BOOTLOADER, null);

            // The command is sent before close so it goes out over the still-open connection.
            DeviceInterface.Device.close();
        }

        private void btnADCCalibration_Click(object sender, RoutedEventArgs e)
        {
            pageSwitch.switchTo(new ServiceADCCalibration(pageSwitch));
        }

        private void btnFileSystem_Click(object sender, RoutedEventArgs e)
        {
            pageSwitch.switchTo(new ServiceFileSystem(pageSwitch));
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            debugOutput.Document.Blocks.Clear();
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(new System.Windows.Documents.TextRange(debugOutput.Document.ContentStart, debugOutput.Document.ContentEnd).Text);
        }

        private void remoteSaveImage_Click(object sender, RoutedEventArgs e)
        {
            if (remoteDisplayImage != null)
            {
                Clipboard.SetImage(remoteDisplayImage);
            }
        }

        private unsafe void remoteRefresh_Click(object sender, RoutedEventArgs e)
        {
            // A request with no payload returns display info; only a 5-byte reply is parsed, into
            // width and height.
            Plugin.communication.Message message = DeviceInterface.Device.sendMessageAndReceive(RemoteControlDisplay.REMOTECONTROL_GETFRAMEBUFFER, null);

            if (message != null && message.data != null && message.data.Length == 5)
            {
                RemoteControlDisplayInfoResponse info = new RemoteControlDisplayInfoResponse(message.data);

                var pixels = new System.Collections.Generic.List<byte>();

                RemoteControlDisplay request = new RemoteControlDisplay();
                request.page = 0;
                // Pages are requested from 0 upward and their data appended in order; a null reply
                // or a 2-byte reply ends the transfer.
                while (true)
                {
                    message = DeviceInterface.Device.sendMessageAndReceive(RemoteControlDisplay.REMOTECONTROL_GETFRAMEBUFFER, request.getBuffer());

                    if (message == null || message.data == null || message.data.Length == 2)
                        break;

                    RemoteControlDisplayResponse response = new RemoteControlDisplayResponse(message.data);

                    pixels.AddRange(response.data);
                    request.page++;
                }

                byte[] imagedata = pixels.ToArray();

                int width = info.width;
                int height = info.height;

                // Each pixel takes 2 bytes, so e.g. a 128x64 display needs at least 16384 bytes;
                // the product is taken as long so large sizes cannot overflow int.
                if (width <= 0 || height <= 0 || imagedata.Length < (long)width * height * 2)
                    return;

                remoteDisplayImage = new WriteableBitmap(width, height, 96, 96, PixelFormats.Rgb24, null);
                // The back buffer may only be written between Lock and Unlock, and AddDirtyRect
                // before Unlock marks the whole image for redraw.
                remoteDisplayImage.Lock();

                var backBuffer = (byte*)remoteDisplayImage.BackBuffer;
                int index = 0;
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // Rows are addressed with BackBufferStride because a back-buffer row can
                        // be longer than width times 3 bytes.
                        int off = (x * 3) + (y * remoteDisplayImage.BackBufferStride);

                        // Pixels arrive high byte first as RGB565: 5 bits red, 6 green, 5 blue.
                        ushort data = (ushort)(imagedata[index++] << 8 | imagedata[index++]);

                        byte r = (byte)((data >> 11) & 0x1f);
                        byte g = (byte)((data >> 5) & 0x3f);
                        byte b = (byte)(data & 0x1f);

                        // Shifting left and copying the top bits into the freed low bits stretches
                        // each channel to 0..255: red 0x1f gives 0xf8 | 0x07 = 0xff, and 0 stays
                        // 0.
                        r = (byte)(r << 3 | r >> 2);
                        g = (byte)(g << 2 | g >> 4);
                        b = (byte)(b << 3 | b >> 2);


                        backBuffer[off + 0] = r;
                        backBuffer[off + 1] = g;
                        backBuffer[off + 2] = b;
                    }
                }
                remoteDisplayImage.AddDirtyRect(new Int32Rect(0, 0, width, height));

                remoteDisplayImage.Unlock();
                // Freezing makes the bitmap read-only and usable from any thread before it goes to
                // the dispatcher and later the clipboard.
                remoteDisplayImage.Freeze();

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    displayImage.Source = remoteDisplayImage;
                }));
            }
        }

        private void OnStatusDataAvailable(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                EasyStatusMessage statusData = DeviceInterface.Device?.statusData;

                if (statusData != null && performance != null)
                {
                    performance.Content = statusData.performance.ToString() + " hz";
                    debug1.Content = statusData.debug1;
                    debug2.Content = statusData.debug2;
                    debug3.Content = statusData.debug3;
                    debug4.Content = statusData.debug4;
                }

                // The shared buffer is emptied after appending so the next event adds only text
                // that arrived since; debugOverrun shows DebugOutputBufferUnderrun.
                if (DeviceInterface.DebugOutput != "" && debugOutput != null)
                {
                    debugOutput.AppendText(DeviceInterface.DebugOutput);
                    DeviceInterface.DebugOutput = "";

                    debugOutput.ScrollToEnd();
                    debugOverrun.Content = DeviceInterface.DebugOutputBufferUnderrun;
                }

            }));
        }
    }
}
