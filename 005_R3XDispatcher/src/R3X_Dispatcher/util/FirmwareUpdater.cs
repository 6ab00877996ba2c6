/*
 * Writes a firmware image to the device through its bootloader, page by page, and reports each
 * step to a FirmwareUpdateProgress as a text key plus page numbers. updateFromFile loads either an
 * Intel HEX file or another file format and splits the bytes into PAGESIZE chunks. Each chunk is
 * wrapped in a BootloaderWriteFlashMessage and sent with sendMessageAndReceive, and the update
 * stops at the first missing or non-zero reply. If the device answered a SHOW_INFO probe, a
 * percent figure is also sent to the device after each page. After the last page the method sends
 * a flash sign message and then START_APPLICATION.
 */
using Plugin.communication;
using R3X_Dispatcher.communication;
using R3X_Dispatcher.communication.messages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace R3X_Dispatcher.util
{
    public class FirmwareUpdater
    {
        /// <summary>
        /// Bytes per flash write. It also sets the page count and the padded size of the last page.
        /// Because it is a public static field that is not readonly, changing it affects every
        /// later update.
        /// </summary>
        public static int PAGESIZE = 1024;

        /// <summary>
        /// Receives progress from updateFromFile. Action texts are keys such as
        /// "FIRMWAREUPDATE_ACTION_SEND_DATA", with an optional replacement string such as "3/7".
        /// Progress is counted in pages, up to the maximum that is set once per update.
        /// </summary>
        public interface FirmwareUpdateProgress
        {
            void setFirmwareUpdateAction(string text, string replacement = "");
            void setFirmwareUpdateProgress(int progress);
            void setFirmwareUpdateProgressMaximum(int progressMax);
        }

        /// <summary>
        /// Wire layout of one flash write: the page number as 16 bits, one flag byte, then datasize
        /// data bytes.
        /// </summary>
        public class BootloaderWriteFlashMessage
        {
            /// <summary>
            /// Message ID passed to sendMessageAndReceive. Replies are matched against
            /// BootloaderWriteFlashMessageResponse.WRITEFLASH.
            /// </summary>
            public static Byte WRITEFLASH = 0x03;
            public BootloaderWriteFlashMessage(int datasize)
            {
                this.datasize = datasize;
                data = new byte[datasize];
            }

            /// <summary>
            /// Requires the buffer to hold exactly one message, for example 1027 bytes for a
            /// datasize of 1024, and then decodes it from offset 0.
            /// </summary>
            public BootloaderWriteFlashMessage(int datasize, Byte[] buffer) : this(datasize)
            {
                if (buffer.Length != this.getSize())
                {
                    throw new Exception("messagesize(" + this.getSize() + " bytes) not equal to buffersize(" + buffer.Length + " bytes)");
                }
                this.fromBuffer(buffer, 0);
            }

            /// <summary>
            /// Copy constructor. The data array is cloned, so the copy and the source do not share
            /// bytes.
            /// </summary>
            public BootloaderWriteFlashMessage(BootloaderWriteFlashMessage obj)
            {
                this.datasize = obj.datasize;
                this.page = obj.page;
                this.flags = obj.flags;
                this.data = (byte[])obj.data.Clone();
            }

            /// <summary>
            /// Two bytes of page number plus one flag byte plus the data, for example 1024 + 2 + 1
            /// = 1027.
            /// </summary>
            public int getSize()
            {
                return datasize + 2 + 1;
            }

            /// <summary>
            /// Reads page, flags and data in that order, starting at position. It throws if fewer
            /// than getSize() bytes remain after position. The advanced position is local and is
            /// not returned.
            /// </summary>
            public void fromBuffer(byte[] buffer, int position)
            {
                if (position + this.getSize() > buffer.Length)
                {
                    throw new Exception("buffersize(" + buffer.Length + " bytes) to small for message(" + this.getSize() + " bytes)");
                }
                page = NumberConvert.getUInt16(buffer, position);
                position += 2;
                flags = NumberConvert.getUInt8(buffer, position);
                position += 1;
                data = NumberConvert.getBuffer(buffer, position, datasize);
                position += datasize;
            }

            /// <summary>
            /// Serializes in the same order that fromBuffer reads: page, flags, then data, with
            /// datasize as the length passed to toBuffer.
            /// </summary>
            public byte[] getBuffer()
            {
                List<byte> data = new List<byte>();
                data.AddRange(NumberConvert.toBufferUInt16(page));
                data.AddRange(NumberConvert.toBufferUInt8(flags));
                data.AddRange(NumberConvert.toBuffer(this.data, datasize));
                return data.ToArray();
            }

            /// <summary>
            /// Compares page, flags and the data bytes, but not datasize. A null argument throws
            /// NullReferenceException.
            /// </summary>
            public Boolean Equals(BootloaderWriteFlashMessage obj)
            {
                if (page.Equals(obj.page) &&
                    flags.Equals(obj.flags) &&
                    this.data.SequenceEqual(obj.data))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            public int page;
            public int flags;
            public Byte[] data;

            /// <summary>
            /// Set only by the constructors. Assigning an array of a different length to data does
            /// not change it.
            /// </summary>
            private int datasize;
        }

        /// <summary>
        /// Returns true only when every page was acknowledged with result 0 and the final messages
        /// were sent. It returns false for a missing file, a disconnected device, or a rejected or
        /// unacknowledged page. Exceptions thrown while reading the file are not caught here.
        /// </summary>
        public static bool updateFromFile(FirmwareUpdateProgress progress, string filename)
        {
            bool isEncrypted = false;
            progress.setFirmwareUpdateAction("FIRMWAREUPDATE_ACTION_READ_FIRMWARE");
            progress.setFirmwareUpdateProgress(0);
            
            if (!File.Exists(filename))
            {
                progress.setFirmwareUpdateAction("FIRMWAREUPDATE_ACTION_READ_NOTFOUND");
                return false;
            }

            bool hasOneLineDialog = false;
            try
            {
                // Probes the one-line info display. A reply carrying the same SHOW_INFO ID turns
                // on the per-page status messages. Any exception is swallowed and leaves them off.
                var msg = R3XDevice.getInstance().sendMessageAndReceive(BootloaderShowInfoMessage.SHOW_INFO);
                if (msg != null && msg.messageID == BootloaderShowInfoMessage.SHOW_INFO)
                {
                    hasOneLineDialog = true;
                    BootloaderShowInfoMessage showInfo = new BootloaderShowInfoMessage();
                    showInfo.progress = 0;
                    showInfo.text = "Preparing flash";
                    showInfo.color_r = 255;
                    showInfo.color_g = 255;
                    showInfo.color_b = 255;
                    R3XDevice.getInstance().sendMessageAndReceive(BootloaderShowInfoMessage.SHOW_INFO, showInfo.getBuffer());
                }
            } catch { }
            

            List<byte> filedata = new List<byte>();
            // The file type is chosen by extension, ignoring case. A ".hex" file is parsed as
            // Intel HEX and its pages carry flag 0. Any other file goes through
            // FirmwareUpdateFile.readFile and its pages carry flag 1.
            if (filename.ToLower().EndsWith(".hex"))
            {
                IntelHexFile file = new IntelHexFile();
                file.read(filename);
                filedata.AddRange(file.getBuffer());
            } else
            {
                isEncrypted = true;
                filedata.AddRange(FirmwareUpdateFile.readFile(filename));
            }

            progress.setFirmwareUpdateAction("FIRMWAREUPDATE_ACTION_CALCULATE");
            // Rounds up. For example, 2500 bytes give 2 full pages and a pagecount of 3, with the
            // third page holding 452 bytes.
            int pagecount = filedata.Count / PAGESIZE;
            if (pagecount * PAGESIZE < filedata.Count)
            {
                pagecount++;
            }
            progress.setFirmwareUpdateProgressMaximum(pagecount);

            // The connection is checked only after the file has been read and the info probe sent,
            // so a missing device is reported after parsing.
            if (!R3XDevice.getInstance().connected())
            {
                progress.setFirmwareUpdateAction("FIRMWAREUPDATE_ACTION_DEVICE_NOT_READY");
                return false;
            }

            // 6000 is passed to setTimeout before any page is written, so it covers every page
            // write and status message that follows.
            R3XDevice.getInstance().setTimeout(6000);
            int currentpage = 0;
            // Handles full pages only. Each pass sends the first PAGESIZE bytes, waits for the
            // reply, then drops those bytes from filedata. Any remainder is handled after the
            // loop.
            while (filedata.Count >= PAGESIZE)
            {
                byte[] pagedata = filedata.GetRange(0, PAGESIZE).ToArray();
                BootloaderWriteFlashMessage write = new BootloaderWriteFlashMessage(PAGESIZE);
                write.page = currentpage;
                write.flags = (isEncrypted?1:0);
                write.data = pagedata;

                progress.setFirmwareUpdateAction("FIRMWAREUPDATE_ACTION_SEND_DATA", (currentpage+1) + "/" + pagecount);
                // No reply, or a reply with another message ID, ends the update as unacknowledged.
                // A matching reply with a non-zero result ends it as rejected. Both cases report
                // the 1-based page number.
                Plugin.communication.Message retmsg = R3XDevice.getInstance().sendMessageAndReceive(BootloaderWriteFlashMessage.WRITEFLASH, write.getBuffer());
                if (retmsg != null && retmsg.messageID == BootloaderWriteFlashMessageResponse.WRITEFLASH)
                {
                    BootloaderWriteFlashMessageResponse retmsgClass = new BootloaderWriteFlashMessageResponse(retmsg.data);
                    if (retmsgClass.result != 0)
                    {
                        
                        progress.setFirmwareUpdateAction("FIRMWAREUPDATE_ACTION_SEND_DATA_ERROR", (currentpage + 1).ToString());
                        return false;
                    }
                } else
                {
                    progress.setFirmwareUpdateAction("FIRMWAREUPDATE_ACTION_SEND_DATA_ERROR_NO_ACK", (currentpage + 1).ToString());
                    return false;
                }

                // Integer percent over all pages. For example, page index 0 of 3 gives 100/3 = 33,
                // and the last page gives 100.
                int publicProgress = ((currentpage + 1) * 100) / pagecount;
                if (hasOneLineDialog)
                {
                    BootloaderShowInfoMessage showInfo = new BootloaderShowInfoMessage();
                    showInfo.progress = publicProgress;
                    showInfo.text = "Flashing: " + publicProgress + "%";
                    showInfo.color_r = 255;
                    showInfo.color_g = 255;
                    showInfo.color_b = 255;
                    R3XDevice.getInstance().sendMessageAndReceive(BootloaderShowInfoMessage.SHOW_INFO, showInfo.getBuffer());
                }

                progress.setFirmwareUpdateProgress(currentpage + 1);
                
                // Skip builds a new list each time, so filedata shrinks by one page per pass.
                filedata = filedata.Skip(PAGESIZE).ToList();
                currentpage++;
            }
            // The last, partial page is padded with 0xFF up to PAGESIZE, so this message carries
            // the same data size as the others. For example, 452 data bytes get 572 bytes of 0xFF.
            if (filedata.Count > 0)
            {
                BootloaderWriteFlashMessage write = new BootloaderWriteFlashMessage(PAGESIZE);
                write.page = currentpage;
                write.flags = (isEncrypted ? 1 : 0);
                write.data = filedata.ToArray();

                if (write.data.Length < PAGESIZE)
                {
                    byte[] rest = new byte[PAGESIZE - write.data.Length];
                    for (int i = 0; i < rest.Length; i++)
                    {
                        rest[i] = 0xFF;
                    }
                    List<byte> data = new List<byte>();
                    data.AddRange(write.data);
                    data.AddRange(rest);
                    write.data = data.ToArray();
                }

                progress.setFirmwareUpdateAction("FIRMWAREUPDATE_ACTION_SEND_DATA", (currentpage + 1).ToString() + "/" + pagecount);
                Plugin.communication.Message retmsg = R3XDevice.getInstance().sendMessageAndReceive(BootloaderWriteFlashMessage.WRITEFLASH, write.getBuffer());
                progress.setFirmwareUpdateAction("FIRMWAREUPDATE_ACTION_SEND_DATA_WAIT_ACK", (currentpage + 1).ToString() + "/" + pagecount);
                if (retmsg != null && retmsg.messageID == BootloaderWriteFlashMessageResponse.WRITEFLASH)
                {
                    BootloaderWriteFlashMessageResponse retmsgClass = new BootloaderWriteFlashMessageResponse(retmsg.data);
                    if (retmsgClass.result != 0)
                    {

                        progress.setFirmwareUpdateAction("FIRMWAREUPDATE_ACTION_SEND_DATA_ERROR", (currentpage + 1).ToString());
                        return false;
                    }
                }
                else
                {
                    progress.setFirmwareUpdateAction("FIRMWAREUPDATE_ACTION_SEND_DATA_ERROR_NO_ACK", (currentpage + 1).ToString());
                    return false;
                }


                int publicProgress = ((currentpage + 1) * 100) / pagecount;
                if (hasOneLineDialog)
                {
                    BootloaderShowInfoMessage showInfo = new BootloaderShowInfoMessage();
                    showInfo.progress = publicProgress;
                    showInfo.text = "Flashing: " + publicProgress + "%";
                    showInfo.color_r = 255;
                    showInfo.color_g = 255;
                    showInfo.color_b = 255;
                    R3XDevice.getInstance().sendMessageAndReceive(BootloaderShowInfoMessage.SHOW_INFO, showInfo.getBuffer());
                }

                progress.setFirmwareUpdateProgress(currentpage + 1);
            }

            // Thread.Sleep takes milliseconds, so this is a 300 ms pause before the flash sign and
            // 600 ms after it. The flash sign and START_APPLICATION both go out with sendMessage,
            // so no reply is checked.
            System.Threading.Thread.Sleep(300);

            // Reached only after every page was accepted, because each earlier failure returns
            // before this point and so skips the sign and the application start.
            BootloaderFlashSignMessage flashsign = new BootloaderFlashSignMessage();
            flashsign.sign = 0xA5;
            R3XDevice.getInstance().sendMessage(BootloaderFlashSignMessage.SETFLASHSIGN, flashsign.getBuffer());

            System.Threading.Thread.Sleep(300);


            System.Threading.Thread.Sleep(300);
            // Sent last. The method returns true once it has been sent, whatever the device does
            // afterwards.
            R3XDevice.getInstance().sendMessage(BootloaderDeviceModeMessage.START_APPLICATION);
            
            progress.setFirmwareUpdateAction("FIRMWAREUPDATE_ACTION_READY");

            return true;
        }
    }
}
