/*
 * Stores firmware in a framed file of a 4-byte length, a 1-byte CRC from IButtonCRC, then the raw
 * image. writeFile builds this frame, and readFile checks the length and the CRC before returning
 * only the image bytes.
 */
using Plugin.communication;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace R3X_Dispatcher.util
{
	class FirmwareUpdateFile
	{
		public static void writeFile(string filename, byte[] firmware)
		{
			List<byte> data_file = new List<byte>();
			byte crc = IButtonCRC.getCRC(firmware);
			data_file.AddRange(NumberConvert.toBufferUInt32(firmware.Length));
			data_file.AddRange(NumberConvert.toBufferUInt8(crc));
			data_file.AddRange(firmware);
			File.WriteAllBytes(filename, data_file.ToArray());
		}

		public static byte[] readFile(string filename)
		{
			if (!File.Exists(filename))
			{
				throw new Exception("Firmware file does not exist: " + filename);
			}
			byte[] data = File.ReadAllBytes(filename);
			long firmware_length = NumberConvert.getUInt32(data, 0);
			int expected_crc = NumberConvert.getUInt8(data, 4);
			// The 5 header bytes are not counted, so a 1000-byte image must come from a 1005-byte
			// file.
			if ((data.Length - 5) != firmware_length)
			{
				throw new Exception("Firmware file size mismatch! Firmware file: " + filename + " Filesize (+5): " + data.Length + " Firmware size: " + firmware_length);
			}
			data = data.Skip(5).ToArray();
			// The CRC covers the image alone, the same bytes writeFile fed to getCRC.
			if (expected_crc != IButtonCRC.getCRC(data))
			{
				throw new Exception("CRC error! Firmware file: " + filename);
			}
			return data;
		}
	}
}
