using Plugin.communication;
using Plugin.device;
using System.IO;
using System.Text;
using Xunit;

namespace DeviceManager.Tests.PluginLibrary
{
    public class PluginLibraryTests
    {
        [Fact]
        public void NumberConvertRoundTripsLittleEndian()
        {
            Assert.Equal(new byte[] { 0x34, 0x12 }, NumberConvert.toBufferUInt16(0x1234));
            Assert.Equal(0xFEDC, NumberConvert.getUInt16(NumberConvert.toBufferUInt16(0xFEDC), 0));
            Assert.Equal(-2, NumberConvert.getInt16(NumberConvert.toBufferInt16(-2), 0));
            Assert.Equal(new byte[] { 0x78, 0x56, 0x34, 0x12 }, NumberConvert.toBufferUInt32(0x12345678));
            Assert.Equal(0xFFFFFFFEL, NumberConvert.getUInt32(NumberConvert.toBufferUInt32(0xFFFFFFFEL), 0));
            Assert.Equal(-5L, NumberConvert.getInt32(NumberConvert.toBufferInt32(-5), 0));
            Assert.Equal(-1, NumberConvert.getInt8(NumberConvert.toBufferInt8(-1), 0));
            Assert.Equal(0xAB, NumberConvert.getUInt8(new byte[] { 0, 0xAB }, 1));
        }

        [Fact]
        public void StringFieldsWithoutTerminatorKeepTheirLastCharacter()
        {
            byte[] field = Encoding.UTF8.GetBytes("R3Xé");

            Assert.Equal("R3Xé", NumberConvert.getStringUTF8(field, 0, field.Length));
            Assert.Equal("R3X", NumberConvert.getString(field, 0, 3));
            Assert.Equal("R3", NumberConvert.getString(new byte[] { 0x52, 0x33, 0x00, 0x58 }, 0, 4));
        }

        [Fact]
        public void DeviceTypeInfoReadsIdTypeNameLines()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "37:R3X:R3X Flight Controller\n\n 12:OTHER:Other \n");
            var info = new PluginDeviceTypeInfo();

            Assert.True(info.loadDeviceInfo(file));
            PluginDeviceType type = info.getDeviceTypeInfo(37);
            Assert.Equal("R3X", type.Type);
            Assert.Equal("R3X Flight Controller", type.Name);
            Assert.Equal("Other", info.getDeviceTypeInfo(12).Name);
            Assert.Null(info.getDeviceTypeInfo(99));

            File.WriteAllText(file, "37:R3X:R3X\nnot a line\n");
            Assert.False(info.loadDeviceInfo(file));
            Assert.False(info.loadDeviceInfo(file + ".missing"));
            File.Delete(file);
        }

        [Fact]
        public void MessageVersionChecksTheFirstWordAndTheId()
        {
            Message message = new Message { messageID = 11, data = new byte[] { 0x02, 0x01, 0xFF } };

            Assert.True(message.isVersion(0x0102));
            Assert.False(message.isVersion(0x0201));
            Assert.True(message.isMessageIDVersion(11, 0x0102));
            Assert.False(message.isMessageIDVersion(12, 0x0102));
            Assert.False(new Message { messageID = 11, data = new byte[] { 0x02 } }.isVersion(2));
        }
    }

    [CollectionDefinition("NumberConvert byte order", DisableParallelization = true)]
    public class NumberConvertByteOrder { }

    [Collection("NumberConvert byte order")]
    public class NumberConvertBigEndianTests
    {
        [Fact]
        public void ThirtyTwoBitValuesFollowTheByteOrder()
        {
            NumberConvert.little_endian = false;
            try
            {
                Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, NumberConvert.toBufferUInt32(0x12345678));
                Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFB }, NumberConvert.toBufferInt32(-5));
                Assert.Equal(0x12345678L, NumberConvert.getUInt32(new byte[] { 0x12, 0x34, 0x56, 0x78 }, 0));
                Assert.Equal(-5L, NumberConvert.getInt32(new byte[] { 0xFF, 0xFF, 0xFF, 0xFB }, 0));
            }
            finally
            {
                NumberConvert.little_endian = true;
            }
        }
    }
}
