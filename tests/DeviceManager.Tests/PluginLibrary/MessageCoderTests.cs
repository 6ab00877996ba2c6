using DeviceManager.Tests.Fakes;
using Plugin.communication;
using Xunit;

namespace DeviceManager.Tests.PluginLibrary
{
    public class MessageCoderTests
    {
        [Fact]
        public void SendsTheFrameAndReadsTheAnswer()
        {
            FakeDevice device = new FakeDevice(m => FakeDevice.Frame(m.messageID, new byte[] { 0x42 }));

            Message answer = new MessageCoder(device).sendMessageAndReceive(0x05, new byte[] { 0x0A, 0x0B, 0x0C });

            // sync, id, length low/high, iButton CRC8 over header (CRC byte 0) and data, then the data
            Assert.Equal(new byte[] { 0xCB, 0x05, 0x03, 0x00, 0x4E, 0x0A, 0x0B, 0x0C }, device.Written.ToArray());
            Assert.Equal(0x05, answer.messageID);
            Assert.Equal(new byte[] { 0x42 }, answer.data);
        }

        [Fact]
        public void BadCrcIsAskedForOnceMoreThenGivesNull()
        {
            FakeDevice device = new FakeDevice(m =>
            {
                byte[] frame = FakeDevice.Frame(m.messageID, new byte[] { 1, 2 });
                frame[4] ^= 0xFF;
                return frame;
            });

            Assert.Null(new MessageCoder(device).sendMessageAndReceive(0x01));
            Assert.Equal(2, device.Received.Count);
            Assert.All(device.Received, m => Assert.Equal(0x01, m.messageID));
        }

        [Fact]
        public void BadCrcThenGoodAnswerOnTheRetry()
        {
            int calls = 0;
            FakeDevice device = new FakeDevice(m =>
            {
                byte[] frame = FakeDevice.Frame(m.messageID, new byte[] { 7 });
                if (calls++ == 0) frame[5] ^= 0xFF;
                return frame;
            });

            Message answer = new MessageCoder(device).sendMessageAndReceive(0x01);

            Assert.Equal(new byte[] { 7 }, answer.data);
        }
    }
}
