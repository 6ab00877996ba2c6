using System;

namespace Plugin.communication
{
    /// <summary>
    /// <para>
    /// IButton CRC calculation implementation.
    /// </para>
    /// </summary>
    public class IButtonCRC
    {
        private byte crc = 0x0;

        /// <summary>
        /// Get CRC sum of one byte
        /// </summary>
        /// <param name="ucData">Data to check</param>
        /// <returns>CRC Sum</returns>
        public byte update(byte ucData)
        {
            this.crc ^= ucData;
            for (byte i = 0; i < 8; i++)
            {
                if ((this.crc & 0x01) != 0)
                {
                    this.crc = (byte)((this.crc >> 1) ^ 0x8c);
                }
                else
                {
                    this.crc = (byte)(this.crc >> 1);
                }
            }
            return this.crc;
        }

        /// <summary>
        /// <para>Caclulate CRC from buffer</para>
        /// </summary>
        /// <param name="vaucBuffer">Buffer to check</param>
        /// <returns>CRC sum</returns>
        public byte update(byte[] vaucBuffer)
        {
            for (int i = 0; i < vaucBuffer.Length; i++)
            {
                this.update(vaucBuffer[i]);
            }
            return this.crc;
        }

        /// <summary>
        /// <para>Caclulate CRC from buffer</para>
        /// </summary>
        /// <param name="vaucBuffer">Buffer to check</param>
        /// <param name="vnBufferLength">Length of buffer</param>
        /// <returns>CRC sum</returns>
        public byte update(byte[] vaucBuffer, int vnBufferLength)
        {
            for (int i = 0; i < vnBufferLength; i++)
            {
                this.update(vaucBuffer[i]);
            }
            return this.crc;
        }

        /// <summary>
        /// <para>Caclulate CRC from buffer</para>
        /// </summary>
        /// <param name="vaucBuffer">Buffer to check</param>
        /// <param name="start">Begin in buffer</param>
        /// <param name="count">Length of buffer</param>
        /// <returns>CRC sum</returns>
        public byte update(byte[] vaucBuffer, int start, int count)
        {
            for (int i = 0; i < count; i++)
            {
                this.update(vaucBuffer[start + i]);
            }
            return this.crc;
        }

        /// <summary>
        /// Get CRC sum
        /// </summary>
        /// <returns>CRC Sum</returns>
        public byte getCRC()
        {
            return this.crc;
        }

        /// <summary>
        /// <para>Caclulate CRC from buffer</para>
        /// </summary>
        /// <param name="vaucBuffer">Buffer to check</param>
        /// <returns>CRC sum</returns>
        public static byte getCRC(byte[] vaucBuffer)
        {
            IButtonCRC oCRC = new IButtonCRC();
            return oCRC.update(vaucBuffer);
        }

        /// <summary>
        /// <para>Caclulate CRC from buffer</para>
        /// </summary>
        /// <param name="vaucBuffer">Buffer to check</param>
        /// <param name="vnBufferLength">Length of buffer</param>
        /// <returns>CRC sum</returns>
        public static byte getCRC(byte[] vaucBuffer, int vnBufferLength)
        {
            IButtonCRC oCRC = new IButtonCRC();
            return oCRC.update(vaucBuffer, vnBufferLength);
        }
    }
}
