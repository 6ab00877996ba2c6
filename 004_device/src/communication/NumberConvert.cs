using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Plugin.communication
{
    /// <summary>
    /// Converter class for numbers and buffers
    /// </summary>
    public class NumberConvert
    {
        /// <summary>
        /// <para>Little Endian Byte Order</para>
        /// </summary>
        public static bool little_endian = true;

        /// <summary>
        /// <para>String Encoding like UTF8, ASCII, ...</para>
        /// </summary>
        public static Encoding string_encoding = System.Text.Encoding.UTF8;

        /// <summary>
        /// <para>Get string from buffer at position with size</para>
        /// </summary>
        /// <param name="buffer">Buffer</param>
        /// <param name="position">Position in Buffer</param>
        /// <param name="size">Size/length of string</param>
        /// <returns>String</returns>
        public static string getString(byte[] buffer, int position, int size)
        {
            // The range from position to position plus size must lie inside buffer. A shorter copy
            // makes the loop below index past its end.
            byte[] data = NumberConvert.getBuffer(buffer, position, size);
            int stringEnd = size;
            // The string ends at the first zero byte, or fills the whole field if there is none:
            // 41 42 00 43 with size 4 gives "AB".
            for (int i = 0; i < size; i++)
            {
                if (data[i] == 0x00)
                {
                    stringEnd = i;
                    break;
                }
            }
            if (stringEnd == 0) { return ""; }
            // Decodes with the static string_encoding, which every caller of getString and
            // toBufferString shares.
            return NumberConvert.string_encoding.GetString(data, 0, stringEnd);
        }

        /// <summary>
        /// <para>Get UTF8 encoded string from buffer at position with size</para>
        /// </summary>
        /// <param name="buffer">Buffer</param>
        /// <param name="position">Position in Buffer</param>
        /// <param name="size">Size/length of string</param>
        /// <returns>String</returns>
        public static string getStringUTF8(byte[] buffer, int position, int size)
        {
            byte[] data = NumberConvert.getBuffer(buffer, position, size);
            int stringEnd = size;
            for (int i = 0; i < size; i++)
            {
                if (data[i] == 0x00)
                {
                    stringEnd = i;
                    break;
                }
            }
            if (stringEnd == 0) { return ""; }
            // Always UTF-8, whatever string_encoding is set to.
            return System.Text.Encoding.UTF8.GetString(data, 0, stringEnd);
        }

        /// <summary>
        /// <para>Get ASCII encoded string from buffer at position with size</para>
        /// </summary>
        /// <param name="buffer">Buffer</param>
        /// <param name="position">Position in Buffer</param>
        /// <param name="size">Size/length of string</param>
        /// <returns>String</returns>
        public static string getStringASCII(byte[] buffer, int position, int size)
        {
            string ret = "";
            byte[] data = NumberConvert.getBuffer(buffer, position, size);
            int stringEnd = size;
            for (int i = 0; i < size; i++)
            {
                if (data[i] == 0x00)
                {
                    stringEnd = i;
                    break;
                }
                else
                {
                    // Each byte is decoded on its own. With the .NET ASCII encoding, bytes above
                    // 0x7F become '?'.
                    ret += System.Text.Encoding.ASCII.GetString(data, i, 1);
                }
            }
            if (stringEnd == 0) { return ""; }
            return ret;
        }

        /// <summary>
        /// <para>Get sub buffer from buffer at position with size</para>
        /// </summary>
        /// <param name="buffer">Source Buffer</param>
        /// <param name="position">Position in Buffer</param>
        /// <param name="size">Size/length of sub buffer</param>
        /// <returns>Sub buffer</returns>
        public static byte[] getBuffer(byte[] buffer, int position, int size)
        {
            // Skip and Take clip instead of throwing. A position past the end gives an empty
            // array, and the result can be shorter than size. A new array is always returned.
            return buffer.Skip(position).Take(size).ToArray();
        }

        /// <summary>
        /// <para>Get unsigned 8 bit value from buffer at position</para>
        /// </summary>
        /// <param name="buffer">Buffer</param>
        /// <param name="position">Position in Buffer</param>
        /// <returns></returns>
        public static int getUInt8(byte[] buffer, int position)
        {
            // The result is always in the range 0 to 255.
            return buffer[position] & 0xFF;
        }

        /// <summary>
        /// <para> Get unsigned 8 bit value array from buffer at position</para>
        /// </summary>
        /// <param name="buffer">Buffer</param>
        /// <param name="position">Position in Buffer</param>
        /// <param name="count">Length of Buffer</param>
        /// <returns></returns>
        public static int[] getUInt8Array(byte[] buffer, int position, int count)
        {
            // Reads count consecutive bytes starting at position.
            int[] retVal = new int[count];
            for (int i = 0; i < count; i++)
            {
                retVal[i] = NumberConvert.getUInt8(buffer, position + i);
            }
            return retVal;
        }

        /// <summary>
        /// <para>Get signed 8 bit value from buffer at position</para>
        /// </summary>
        /// <param name="buffer">Buffer</param>
        /// <param name="position">Position in Buffer</param>
        /// <returns></returns>
        public static int getInt8(byte[] buffer, int position)
        {
            // The sbyte cast reinterprets the bit pattern: 0xFF gives -1 and 0x80 gives -128.
            return (sbyte)buffer[position];
        }

        /// <summary>
        /// <para> Get signed 8 bit value array from buffer at position</para>
        /// </summary>
        /// <param name="buffer">Buffer</param>
        /// <param name="position">Position in Buffer</param>
        /// <param name="count">Number in Buffer</param>
        /// <returns></returns>
        public static int[] getInt8Array(byte[] buffer, int position, int count)
        {
            int[] retVal = new int[count];
            for (int i = 0; i < count; i++)
            {
                retVal[i] = NumberConvert.getInt8(buffer, position + i);
            }
            return retVal;
        }

        /// <summary>
        /// <para>Get unsigned 16 bit value from buffer at position</para>
        /// </summary>
        /// <param name="buffer">Buffer</param>
        /// <param name="position">Position in Buffer</param>
        /// <returns></returns>
        public static int getUInt16(byte[] buffer, int position)
        {
            if (NumberConvert.little_endian)
            {
                // Builds four hex digits with the high byte first, then parses them. Little-endian
                // bytes 34 12 give "1234", which is 4660. Both position and position + 1 must
                // exist.
                return Convert.ToUInt16(buffer[position + 1].ToString("X2") + buffer[position].ToString("X2"), 16);
            }
            else
            {
                return Convert.ToUInt16(buffer[position].ToString("X2") + buffer[position + 1].ToString("X2"), 16);
            }
        }

        /// <summary>
        /// <para>Get unsigned 16 bit value array from buffer at position</para>
        /// </summary>
        /// <param name="buffer">Buffer</param>
        /// <param name="position">Position in Buffer</param>
        /// <param name="count">Number in Buffer</param>
        /// <returns></returns>
        public static int[] getUInt16Array(byte[] buffer, int position, int count)
        {
            int[] retVal = new int[count];
            for (int i = 0; i < count; i++)
            {
                // Each element advances 2 bytes, so count values need 2 * count bytes from
                // position.
                retVal[i] = NumberConvert.getUInt16(buffer, position + (i * 2));
            }
            return retVal;
        }

        /// <summary>
        /// <para>Get signed 16 bit value from buffer at position</para>
        /// </summary>
        /// <param name="buffer">Buffer</param>
        /// <param name="position">Position in Buffer</param>
        /// <returns></returns>
        public static int getInt16(byte[] buffer, int position)
        {
            if (NumberConvert.little_endian)
            {
                // Convert.ToInt16 in base 16 reads the digits as two's complement: little-endian
                // FE FF gives "FFFE", which is -2.
                return Convert.ToInt16(buffer[position + 1].ToString("X2") + buffer[position].ToString("X2"), 16);
            }
            else
            {
                return Convert.ToInt16(buffer[position].ToString("X2") + buffer[position + 1].ToString("X2"), 16);
            }
        }

        /// <summary>
        /// <para>Get signed 16 bit value array from buffer at position</para>
        /// </summary>
        /// <param name="buffer">Buffer</param>
        /// <param name="position">Position in Buffer</param>
        /// <param name="count">Number in Buffer</param>
        /// <returns></returns>
        public static int[] getInt16Array(byte[] buffer, int position, int count)
        {
            int[] retVal = new int[count];
            for (int i = 0; i < count; i++)
            {
                retVal[i] = NumberConvert.getInt16(buffer, position + (i * 2));
            }
            return retVal;
        }

        /// <summary>
        /// <para>Get unsigned 32 bit value from buffer at position</para>
        /// </summary>
        /// <param name="buffer">Buffer</param>
        /// <param name="position">Position in Buffer</param>
        /// <returns></returns>
        public static long getUInt32(byte[] buffer, int position)
        {
            if (!NumberConvert.little_endian)
            {
                // Returned as long so values above Int32.MaxValue stay positive: big-endian 80 00
                // 00 00 gives 2147483648.
                return Convert.ToUInt32(buffer[position].ToString("X2") + buffer[position + 1].ToString("X2") + buffer[position + 2].ToString("X2") + buffer[position + 3].ToString("X2"), 16);
            }
            // Little-endian reads bytes from position + 3 down to position: 78 56 34 12 gives
            // 0x12345678.
            return Convert.ToUInt32(
                buffer[position + 3].ToString("X2") +
                buffer[position + 2].ToString("X2") +
                buffer[position + 1].ToString("X2") +
                buffer[position].ToString("X2")
            , 16);
        }

        /// <summary>
        /// <para>Get unsigned 32 bit value array from buffer at position</para>
        /// </summary>
        /// <param name="buffer">Buffer</param>
        /// <param name="position">Position in Buffer</param>
        /// <param name="count">Number in Buffer</param>
        /// <returns></returns>
        public static long[] getUInt32Array(byte[] buffer, int position, int count)
        {
            long[] retVal = new long[count];
            for (int i = 0; i < count; i++)
            {
                // Each element advances 4 bytes, so count values need 4 * count bytes.
                retVal[i] = NumberConvert.getUInt32(buffer, position + (i * 4));
            }
            return retVal;
        }

        /// <summary>
        /// <para>Get signed 32 bit value from buffer at position</para>
        /// </summary>
        /// <param name="buffer">Buffer</param>
        /// <param name="position">Position in Buffer</param>
        /// <returns></returns>
        public static Int64 getInt32(byte[] buffer, int position)
        {
            if (!NumberConvert.little_endian)
            {
                return Convert.ToInt32(buffer[position].ToString("X2") + buffer[position + 1].ToString("X2") + buffer[position + 2].ToString("X2") + buffer[position + 3].ToString("X2"), 16);
            }
            // Parsed as two's complement and then widened to Int64: FF FF FF FF gives -1.
            return Convert.ToInt32(
                buffer[position + 3].ToString("X2") +
                buffer[position + 2].ToString("X2") +
                buffer[position + 1].ToString("X2") +
                buffer[position].ToString("X2")
            , 16);
        }

        /// <summary>
        /// <para>Get signed 32 bit value array from buffer at position</para>
        /// </summary>
        /// <param name="buffer">Buffer</param>
        /// <param name="position">Position in Buffer</param>
        /// <param name="count">Number in Buffer</param>
        /// <returns></returns>
        public static long[] getInt32Array(byte[] buffer, int position, int count)
        {
            Int64[] retVal = new Int64[count];
            for (int i = 0; i < count; i++)
            {
                retVal[i] = NumberConvert.getInt32(buffer, position + (i * 4));
            }
            return retVal;
        }

        /// <summary>
        /// <para>Creates eight bit buffer from unsigned value</para>
        /// </summary>
        /// <param name="value">Value</param>
        /// <returns>Buffer</returns>
        public static byte[] toBufferUInt8(int value)
        {
            byte[] buffer = new byte[1];
            // The cast keeps only the low 8 bits: 300 gives 44, and -1 gives 255.
            byte cval = (byte)value;
            buffer[0] = cval;
            return buffer;
        }

        /// <summary>
        /// <para>Creates buffer from array of unsigned eight bit values</para>
        /// </summary>
        /// <param name="value">Values</param>
        /// <returns>Buffer</returns>
        public static byte[] toBufferUInt8(int[] values)
        {
            List<byte> data = new List<byte>();
            // Writes one byte per value and keeps the input order. An empty array gives an empty
            // buffer.
            foreach (int value in values)
            {
                data.AddRange(NumberConvert.toBufferUInt8(value));
            }
            return data.ToArray();
        }

        /// <summary>
        /// <para>Creates eight bit buffer from signed value</para>
        /// </summary>
        /// <param name="value">Value</param>
        /// <returns>Buffer</returns>
        public static byte[] toBufferInt8(int value)
        {
            byte[] buffer = new byte[1];
            // Values from -128 to 127 round-trip through getInt8: -1 is written as 0xFF.
            sbyte cval = (sbyte)value;
            buffer[0] = (byte)cval;
            return buffer;
        }

        /// <summary>
        /// <para>Creates buffer from array of signed eight bit values</para>
        /// </summary>
        /// <param name="value">Values</param>
        /// <returns>Buffer</returns>
        public static byte[] toBufferInt8(int[] values)
        {
            List<byte> data = new List<byte>();
            foreach (int value in values)
            {
                data.AddRange(NumberConvert.toBufferInt8(value));
            }
            return data.ToArray();
        }

        /// <summary>
        /// <para>Creates sixteen bit buffer from unsigned value with Byte Order</para>
        /// <returns>Buffer</returns>
        /// </summary>
        /// <param name="value">Value</param>
        /// <returns>Buffer</returns>
        public static byte[] toBufferUInt16(int value)
        {
            byte[] buffer = new byte[2];
            // The ushort cast keeps only the low 16 bits: 70000 becomes 4464.
            ushort cval = (ushort)value;
            if (little_endian)
            {

                // Little-endian writes the low byte first: 0x1234 gives 34 12, and big-endian
                // gives 12 34.
                buffer[0] = (byte)cval;
                buffer[1] = (byte)((cval & 0xFF00) >> 8);
            }
            else
            {
                buffer[0] = (byte)((cval & 0xFF00) >> 8);
                buffer[1] = (byte)cval;
            }
            return buffer;
        }

        /// <summary>
        /// <para>Creates buffer from array of unsigned 16 bit values</para>
        /// </summary>
        /// <param name="value">Values</param>
        /// <returns>Buffer</returns>
        public static byte[] toBufferUInt16(int[] values)
        {
            List<byte> data = new List<byte>();
            foreach (int value in values)
            {
                data.AddRange(NumberConvert.toBufferUInt16(value));
            }
            return data.ToArray();
        }

        /// <summary>
        /// <para>Creates sixteen bit buffer from signed value with Byte Order</para>
        /// <returns>Buffer</returns>
        /// </summary>
        /// <param name="value">Value</param>
        /// <returns>Buffer</returns>
        public static byte[] toBufferInt16(int value)
        {
            byte[] buffer = new byte[2];
            // The short cast keeps the low 16 bits. -2 is written as FE FF little-endian, and the
            // sign extension in the mask still yields 0xFF for the high byte.
            short cval = (short)value;
            if (little_endian)
            {

                buffer[0] = (byte)cval;
                buffer[1] = (byte)((cval & 0xFF00) >> 8);
            }
            else
            {
                buffer[0] = (byte)((cval & 0xFF00) >> 8);
                buffer[1] = (byte)cval;
            }
            return buffer;
        }

        /// <summary>
        /// <para>Creates buffer from array of signed 16 bit values</para>
        /// </summary>
        /// <param name="value">Values</param>
        /// <returns>Buffer</returns>
        public static byte[] toBufferInt16(int[] values)
        {
            List<byte> data = new List<byte>();
            foreach (int value in values)
            {
                data.AddRange(NumberConvert.toBufferInt16(value));
            }
            return data.ToArray();
        }

        /// <summary>
        /// <para>Creates thirty two bit buffer from unsigned value</para>
        /// <returns>Buffer</returns>
        /// </summary>
        /// <param name="value">Value</param>
        /// <returns>Buffer</returns>
        public static byte[] toBufferUInt32(Int64 value)
        {
            byte[] buffer = new byte[4];
            // The UInt32 cast keeps the low 32 bits. Bytes are built least significant first and
            // then reversed for big-endian: 0x12345678 gives 78 56 34 12, or 12 34 56 78.
            UInt32 cval = (UInt32)value;
            buffer[0] = (byte)cval;
            buffer[1] = (byte)((cval & 0xFF00) >> 8);
            buffer[2] = (byte)((cval & 0xFF0000) >> 16);
            buffer[3] = (byte)((cval & 0xFF000000) >> 24);
            if (!little_endian)
            {
                Array.Reverse(buffer);
            }
            return buffer;
        }

        /// <summary>
        /// <para>Creates buffer from array of unsigned 32 bit values</para>
        /// </summary>
        /// <param name="value">Values</param>
        /// <returns>Buffer</returns>
        public static byte[] toBufferUInt32(int[] values)
        {
            List<byte> data = new List<byte>();
            foreach (int value in values)
            {
                // Each int is widened and then cast to UInt32, so a negative value gives its
                // two's-complement pattern: -1 gives FF FF FF FF.
                data.AddRange(NumberConvert.toBufferUInt32(value));
            }
            return data.ToArray();
        }

        /// <summary>
        /// <para>Creates thirty two bit buffer from signed value</para>
        /// <returns>Buffer</returns>
        /// </summary>
        /// <param name="value">Value</param>
        /// <returns>Buffer</returns>
        public static byte[] toBufferInt32(Int64 value)
        {
            byte[] buffer = new byte[4];
            // -2 gives FE FF FF FF little-endian, which getInt32 reads back as -2.
            Int32 cval = (Int32)value;
            buffer[0] = (byte)cval;
            buffer[1] = (byte)((cval & 0xFF00) >> 8);
            buffer[2] = (byte)((cval & 0xFF0000) >> 16);
            buffer[3] = (byte)((cval & 0xFF000000) >> 24);
            if (!little_endian)
            {
                Array.Reverse(buffer);
            }
            return buffer;
        }

        /// <summary>
        /// <para>Creates buffer from array of signed 32 bit values</para>
        /// </summary>
        /// <param name="value">Values</param>
        /// <returns>Buffer</returns>
        public static byte[] toBufferInt32(int[] values)
        {
            List<byte> data = new List<byte>();
            foreach (int value in values)
            {
                data.AddRange(NumberConvert.toBufferInt32(value));
            }
            return data.ToArray();
        }

        /// <summary>
        /// <para>Creates buffer from string value</para>
        /// <returns>Buffer</returns>
        /// </summary>
        /// <param name="value">Value</param>
        /// <returns>Buffer</returns>
        public static byte[] toBufferString(string value)
        {
            // Uses the shared string_encoding and adds no terminator or padding.
            return NumberConvert.string_encoding.GetBytes(value);
        }

        /// <summary>
        /// <para>Creates buffer from string value with ending 0 and fixed size</para>
        /// <returns>Buffer</returns>
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="size">Size of buffer</param>
        /// <returns>Buffer</returns>
        public static byte[] toBufferString(string value, int size)
        {
            // The encoded bytes are cut or zero-padded to size. If the encoding fills the field,
            // no terminating zero remains and getString reads the whole field. A cut can split a
            // multi-byte character.
            return toBuffer(NumberConvert.string_encoding.GetBytes(value), size);
        }

        /// <summary>
        /// <para>Creates utf-8 buffer from string value</para>
        /// <returns>Buffer</returns>
        /// </summary>
        /// <param name="value">Value</param>
        /// <returns>Buffer</returns>
        public static byte[] toBufferStringUTF8(string value)
        {
            return System.Text.Encoding.UTF8.GetBytes(value);
        }

        /// <summary>
        /// <para>Creates utf-8 buffer from string value with ending 0 and fixed size</para>
        /// <returns>Buffer</returns>
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="size">Size of buffer</param>
        /// <returns>Buffer</returns>
        public static byte[] toBufferStringUTF8(string value, int size)
        {
            return toBuffer(System.Text.Encoding.UTF8.GetBytes(value), size);
        }

        /// <summary>
        /// <para>Creates ascii buffer from string value with ending 0 and fixed size</para>
        /// <returns>Buffer</returns>
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="size">Size of buffer</param>
        /// <returns>Buffer</returns>
        public static byte[] toBufferStringASCII(string value, int size)
        {
            // Characters outside ASCII are encoded as '?' (0x3F) before sizing.
            return toBuffer(System.Text.Encoding.ASCII.GetBytes(value), size);
        }

        /// <summary>
        /// <para>Creates fixed size buffer from byte array</para>
        /// <returns>Buffer</returns>
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="size">Size of buffer</param>
        /// <returns>Buffer</returns>
        public static byte[] toBuffer(byte[] value, int size)
        {
            List<byte> buffer = new List<byte>();
            // value must not be null. Longer input is cut to size, and shorter input is padded
            // with 0x00: 41 42 with size 4 gives 41 42 00 00.
            if (value.Length > size)
            {
                value = value.Take(size).ToArray();
            }

            buffer.AddRange(value);
            while (buffer.Count < size)
            {
                buffer.Add(0x00);
            }
            return buffer.ToArray();
        }
    }
}
