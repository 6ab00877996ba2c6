/*
 * Builds a 24-byte display request: a progress byte, three colour bytes and a 20-character ASCII
 * text. The text property cuts longer strings to 20 characters on every assignment, whether it
 * comes from code, fromObject or fromBuffer. The stored text therefore never exceeds the
 * 20-character width that getBuffer passes for it. Here getSize is an instance method returning
 * SIZE, so calling it needs an object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace R3X_Dispatcher.communication.messages
{
    public class BootloaderShowInfoMessage
    {
        /// <summary>
        /// Four single-byte fields plus 20 bytes of text make 24.
        /// </summary>
        public const int SIZE = 1 + 1 + 1 + 1 + 20;

        public const byte SHOW_INFO = 100;

        public int progress;
        public int color_r;
        public int color_g;
        public int color_b;
        /// <summary>
        /// Starts empty, so Equals and getBuffer have a non-null string before text is ever
        /// assigned.
        /// </summary>
        private string _text = "";

        public BootloaderShowInfoMessage()
        {
        }

        public BootloaderShowInfoMessage(byte[] buffer)
        {
            if (buffer.Length != getSize())
            {
                throw new Exception("messagesize(" + getSize().ToString() + " bytes) not equal to buffersize(" + buffer.Length.ToString() + " bytes)");
            }
            fromBuffer(buffer, 0);
        }

        public BootloaderShowInfoMessage(BootloaderShowInfoMessage obj)
        {
            fromObject(obj);
        }

        #region IMessage Member

        public string getName()
        {
            return "BootloaderShowInfoMessage";
        }

        public int getSize()
        {
            return BootloaderShowInfoMessage.SIZE;
        }

        public void fromObject(Object obj)
        {
            if (!(obj is BootloaderShowInfoMessage)) { throw new Exception("Wrong class type"); };
            fromObject((BootloaderShowInfoMessage)obj);
        }

        public void fromObject(BootloaderShowInfoMessage obj)
        {
            progress = obj.progress;
            color_r = obj.color_r;
            color_g = obj.color_g;
            color_b = obj.color_b;
            // Goes through the text setter, so a null text on the source throws here.
            text = obj.text;
        }

        public void fromBuffer(byte[] buffer, int position)
        {
            if ((position + getSize()) > buffer.Length)
            {
                throw new Exception("buffersize(" + buffer.Length.ToString() + " bytes) to small for message(" + getSize().ToString() + " bytes)");
            }

            progress = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;
            color_r = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;
            color_g = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;
            color_b = Plugin.communication.NumberConvert.getUInt8(buffer, position);
            position += 1;
            // Reads exactly 20 bytes at offsets 4–23 relative to position. The result passes
            // through the setter like any other assignment.
            text = Plugin.communication.NumberConvert.getStringASCII(buffer, position, 20);
            position += 20;

        }

        public byte[] getBuffer()
        {
            List<byte> buffer = new List<byte>();

            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(progress));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(color_r));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(color_g));
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferUInt8(color_b));
            // The text follows the four single bytes and is written with a fixed width of 20.
            buffer.AddRange(Plugin.communication.NumberConvert.toBufferStringASCII(text, 20));

            return buffer.ToArray();
        }

        public override bool Equals(Object obj)
        {
            return obj is BootloaderShowInfoMessage && Equals((BootloaderShowInfoMessage)obj);
        }

        /// <summary>
        /// Text uses string equality, so case and every character up to the stored length count.
        /// </summary>
        public bool Equals(BootloaderShowInfoMessage obj)
        {
            if (
                    progress.Equals(obj.progress) &&
                    color_r.Equals(obj.color_r) &&
                    color_g.Equals(obj.color_g) &&
                    color_b.Equals(obj.color_b) &&
                    text.Equals(obj.text)
               )
            {
                return true;
            }
            return false;
        }

        public void setDefaultValues()
        {
            throw new Exception("No default values available for this message");
        }
        #endregion

        public string text
        {
            get
            {
                return _text;
            }
            set
            {
                // Example: a 26-character alphabet string keeps only its first 20 characters, "A"
                // through "T". A null value throws here because Length is read.
                if (value.Length > 20)
                {
                    _text = value.Substring(0, 20);
                }
                else
                {
                    _text = value;
                }
            }
        }
    }
}
