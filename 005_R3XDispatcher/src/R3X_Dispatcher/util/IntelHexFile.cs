/*
 * Parses an Intel HEX text file into one contiguous byte image. read checks each record's
 * checksum, appends data records in address order and fills gaps with 0xFF; getBuffer then returns
 * the image. The address base and the data are kept in fields, so a second read on the same
 * instance appends to the first image.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace R3X_Dispatcher.util
{
    class IntelHexFile
    {
        public bool read(string file)
        {
            bool endOfFileFound = false;

            using StreamReader sr = new StreamReader(file);
            string line = sr.ReadLine();
            while (line != null)
            {
                if (line.StartsWith(":"))
                {
                    string rest = line.Substring(1);
                    // The last two hex digits of the record are its checksum. Every hex pair
                    // before them is summed.
                    byte line_crc = System.Convert.ToByte(rest.Substring(rest.Length - 2, 2), 16);

                    int elements = (rest.Length / 2) - 1;
                    int accu = 0;
                    for (int i = 0; i < elements; i++)
                    {
                        Byte buf = System.Convert.ToByte(rest.Substring(i * 2, 2), 16);
                        accu += buf;
                    }

                    // Two's complement of the low byte of the sum. For example, a sum of 0x1F3
                    // keeps 0xF3, inverts it to 0x0C, and adds 1 to give 0x0D, which must equal
                    // the checksum. A low byte of 0 gives 0x100, which is masked back to 0.
                    accu = (((accu & 0xFF) ^ 0xFF) & 0xFF) + 1;
                    accu = accu & 0xFF;
                    if (accu != line_crc)
                    {
                        throw new Exception("Error parsing intel hex - crc check failed");
                    }
                }

                // The fields are length (2 digits), address (4), type (2), then data from index 9.
                // Lines shorter than 11 characters get the checksum check but are not parsed. Only
                // types 00 and 01 are handled; other record types are skipped.
                if ((line.Length >= 11) && line.StartsWith(":"))
                {
                    string dataLength = line.Substring(1, 2);
                    string offset = line.Substring(3, 4);
                    string type = line.Substring(7, 2);
                    if (type == "00")
                    {
                        // data
                        int dataOffset = System.Convert.ToInt32(offset, 16);

                        int length = System.Convert.ToByte(dataLength, 16);
                        string data = line.Substring(9, length * 2);
                        byte[] buffer = new byte[length];
                        for (int i = 0; i < length; i++)
                        {
                            buffer[i] = System.Convert.ToByte(data.Substring(i * 2, 2), 16);
                        }

                        // The first data record's address becomes the image base, so positions in
                        // hexData are relative to it, not to zero.
                        if(!adressStartFound)
                        {
                            adressStartFound = true;
                            adressStart = dataOffset;
                        }

                        // Records must not go backwards. An address below the current end throws,
                        // and an address past it is first filled with 0xFF. For example, base
                        // 0x100 with 0x20 bytes loaded expects 0x120, so a record at 0x130 is
                        // preceded by 16 bytes of 0xFF.
                        if (dataOffset != (adressStart + hexData.Count))
                        {
                            if ((adressStart + hexData.Count) > dataOffset)
                            {
                                throw new Exception("Error parsing intel hex - adress positioning problem");
                            }
                            else
                            {
                                byte[] append = new byte[dataOffset - (hexData.Count + adressStart)];
                                for (int i = 0; i < append.Length; i++)
                                {
                                    append[i] = 0xFF;
                                }
                                hexData.AddRange(append);
                            }
                        }
                        hexData.AddRange(buffer);
                    }
                    else if (type == "01")
                    {
                        // end
                        endOfFileFound = true;
                    }
                }
                line = sr.ReadLine();
            }

            sr.Close();

            // True only if an end-of-file record (type 01) was seen. The data read so far stays in
            // hexData either way.
            return endOfFileFound;
        }
        
        public byte[] getBuffer()
        {
            return hexData.ToArray();
        }

        private List<byte> hexData = new List<byte>();

        private bool adressStartFound = false;
        private int adressStart = 0;
    }
}
