using R3X_1_0_0.communication.messages;
using R3X_1_0_0.util;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace DeviceManager.Tests.R3XPlugin
{
    /// <summary>The configuration as the PDF export writes it, with the names the pages show (res/lang/*.xml).</summary>
    public class R3XExportTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "r3xexport-" + Guid.NewGuid().ToString("N"));

        public R3XExportTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            StringResource.clear();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void PdfHoldsTheConfigurationsNamesAndValues()
        {
            StringResource.clear();
            StringResource.loadFromResource("english");
            EasyConfiguration easy = ConfigHelper.getDefaultConfig().easy;
            easy.system.rx.deadband = 77;
            easy.system.servofrequency = 6006;
            easy.mode[1].rudder.pid.d_gain = 12;
            string file = Path.Combine(folder, "config.pdf");

            new PDFWriter().write(file, easy, new VersionMessage { major = 1, serialnumber = 0x00C0FFEE, hardware_major = 2 });

            string pdf = File.ReadAllText(file, Encoding.GetEncoding("ISO-8859-1"));
            Assert.StartsWith("%PDF-1.4\n", pdf);
            Assert.Contains("(Serial: 00 C0 FF EE) Tj", pdf);
            Assert.Matches(@"\(Deadband\) Tj ET\nBT [^\n]*\(system\.rx\.deadband\) Tj ET\nBT [^\n]*\(77\) Tj", pdf);
            Assert.Matches(@"\(D gain\) Tj ET\nBT [^\n]*\(mode\.1\.rudder\.pid\.d_gain\) Tj ET\nBT [^\n]*\(12\) Tj", pdf);
            Assert.Contains(@"(6006 \(166 Hz\)) Tj", pdf);
            foreach (string key in ReflectionHelper.analyse(easy).Keys)
                Assert.Contains("(" + key + ") Tj", pdf);

            // the cross-reference table gives each object's offset, startxref the table's
            int xref = int.Parse(Regex.Match(pdf, @"startxref\n(\d+)\n%%EOF\n$").Groups[1].Value);
            string[] entries = pdf.Substring(xref).Split('\n').Skip(3).TakeWhile(line => line.EndsWith(" n ")).ToArray();
            Assert.StartsWith("xref\n0 " + (entries.Length + 1) + "\n", pdf.Substring(xref));
            for (int i = 0; i < entries.Length; i++)
                Assert.StartsWith((i + 1) + " 0 obj\n", pdf.Substring(int.Parse(entries[i].Substring(0, 10))));
            Assert.Contains("/Count " + (entries.Length - 3) / 2 + " ", pdf);
        }

        [Fact]
        public void EveryConfigurationValueHasANameInBothLanguages()
        {
            foreach (string language in new[] { "english", "deutsch" })
            {
                StringResource.clear();
                StringResource.loadFromResource(language);
                foreach (string key in ReflectionHelper.analyse(new Configuration().easy).Keys)
                {
                    Assert.True(StringResource.getString(StringResource.getKey(key)) != "", language + ": " + key);
                    Assert.True(StringResource.getString(StringResource.getKey(key.Substring(0, key.LastIndexOf('.')))) != "", language + ": group of " + key);
                }
            }
        }
    }
}
