/*
 * Collects the text lines first: a version header, a blank line, then one row per flattened
 * configuration value. It splits them into pages of 56 lines and writes a minimal PDF by hand.
 * Objects are numbered in write order: 1 is the catalog, 2 the page tree and 3 the font, then each
 * page p adds a page object 4+2p and its content stream 5+2p. The byte offsets of the objects are
 * collected while writing and become the cross-reference table at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using R3X_1_0_0.communication.messages;

namespace R3X_1_0_0.util
{
    /// <summary>
    /// Writes the device's versions and configuration into a PDF: A4 pages in Helvetica, one line per value with its
    /// name (StringResource), its path and its value (with the value's name where there is one).
    /// </summary>
    public class PDFWriter
    {
        private const int LINES_PER_PAGE = 56;
        /// <summary>
        /// Latin-1 gives one byte per character, so the byte count used for /Length and the offsets
        /// matches the text; characters it cannot encode are written as '?'.
        /// </summary>
        private static readonly Encoding LATIN1 = Encoding.GetEncoding("ISO-8859-1");

        public void write(string filename)
        {
            // Uses the connected device's current easy configuration and version info.
            write(filename, DeviceInterface.Device.config.easy, DeviceInterface.Device.versionInfo);
        }

        public void write(string filename, EasyConfiguration config, VersionMessage version)
        {
            List<string[]> lines = new List<string[]>
            {
                new[] { "R3X " + VersionHelper.getSoftwareVersionString(version) },
                new[] { "Device: " + VersionHelper.getDeviceNameString(version) + ", " + VersionHelper.getHardwareVersionString(version) },
                new[] { "Serial: " + VersionHelper.getDeviceSerialStringDisplay(version) },
                new[] { "Software: " + VersionHelper.getSoftwareVersionString(version) + " (" + VersionHelper.getSoftwareDateString(version) + ")" },
                new[] { "Date: " + DateTime.Now.ToString("g") },
                new string[0]
            };
            // Each row shows the label for the key StringResource derives from the path, the path
            // itself, and the value. An optional text is looked up as key_value, so value 3 shows
            // as "3 (text)" when "<key>_3" has a string and as "3" otherwise.
            foreach (KeyValuePair<string, long> value in ReflectionHelper.analyse(config))
            {
                string key = StringResource.getKey(value.Key);
                string item = StringResource.getString(key + "_" + value.Value);
                lines.Add(new[] { StringResource.getString(key), value.Key, value.Value + (item == "" ? "" : " (" + item + ")") });
            }

            List<long> offsets = new List<long>();
            // Ceiling division: 57 lines give (57 + 55) / 56 = 2 pages.
            int pages = (lines.Count + LINES_PER_PAGE - 1) / LINES_PER_PAGE;
            using (FileStream file = File.Create(filename))
            {
                append(file, "%PDF-1.4\n");
                appendObject(file, offsets, "<< /Type /Catalog /Pages 2 0 R >>");
                // Kids lists the page objects 4, 6, 8 and so on, matching the numbering of the
                // page loop.
                appendObject(file, offsets, "<< /Type /Pages /Kids [" + string.Join(" ", Enumerable.Range(0, pages).Select(page => (4 + 2 * page) + " 0 R")) + "] /Count " + pages + " >>");
                appendObject(file, offsets, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
                for (int page = 0; page < pages; page++)
                {
                    StringBuilder content = new StringBuilder();
                    int y = 800;
                    foreach (string[] line in lines.Skip(page * LINES_PER_PAGE).Take(LINES_PER_PAGE))
                    {
                        for (int column = 0; column < line.Length; column++)
                            content.AppendFormat(CultureInfo.InvariantCulture, "BT /F1 {0} Tf {1} {2} Td ({3}) Tj ET\n",
                                page == 0 && line == lines[0] ? 14 : 9, 50 + 190 * column, y, line[column].Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)"));
                        y -= 13;
                    }
                    // /Contents refers to the stream object written right after this page, number
                    // 5+2p.
                    appendObject(file, offsets, "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * page) + " 0 R >>");
                    // /Length is the byte count of the content alone, without the newline before
                    // endstream.
                    appendObject(file, offsets, "<< /Length " + LATIN1.GetByteCount(content.ToString()) + " >>\nstream\n" + content + "\nendstream");
                }

                // startxref must give the byte offset of the xref keyword, so the position is
                // taken before the table is written.
                long xref = file.Position;
                // The table starts with the free entry for object 0, followed by one 20-byte line
                // per object, which is why each offset is padded to ten digits.
                StringBuilder table = new StringBuilder("xref\n0 " + (offsets.Count + 1) + "\n0000000000 65535 f \n");
                foreach (long offset in offsets)
                    table.Append(offset.ToString("D10") + " 00000 n \n");
                // /Size counts object 0 as well, hence offsets.Count + 1.
                table.Append("trailer\n<< /Size " + (offsets.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
                append(file, table.ToString());
            }
        }

        /// <summary>Appends object number offsets.Count + 1.</summary>
        private static void appendObject(Stream file, List<long> offsets, string body)
        {
            // The position is recorded before writing, so the offset points at the start of the "N
            // 0 obj" header.
            offsets.Add(file.Position);
            append(file, offsets.Count + " 0 obj\n" + body + "\nendobj\n");
        }

        private static void append(Stream file, string text)
        {
            byte[] bytes = LATIN1.GetBytes(text);
            file.Write(bytes, 0, bytes.Length);
        }
    }
}
