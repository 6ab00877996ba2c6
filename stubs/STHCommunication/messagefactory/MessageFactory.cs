// Stand-in for the vendor's STHCommunication.messagefactory.MessageFactory (VALLATECCommunicationR3X_1_0_0), which is
// not in the repository: the registry of the message definitions a plug-in ships, loaded from its messages.xml
// (<messages><message name="VersionMessage" size="32" checksum="619303742"/>...</messages>).
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace STHCommunication.messagefactory
{
    public class MessageFactory
    {
        private static MessageFactory instance;

        private readonly Dictionary<string, MessageDefinition> definitions = new Dictionary<string, MessageDefinition>();

        private class MessageDefinition
        {
            public string Name;
            public int Size;
            public uint Checksum;
        }

        public static MessageFactory getInstance()
        {
            lock (typeof(MessageFactory))
                return instance ?? (instance = new MessageFactory());
        }

        /// <summary>Adds the definitions of the XML (a later one of the same name replaces the earlier); one without name, size or checksum is refused.</summary>
        public void load(string xml)
        {
            foreach (XElement message in XDocument.Parse(xml).Root.Elements("message"))
            {
                var definition = new MessageDefinition
                {
                    Name = (string)message.Attribute("name") ?? throw new FormatException("message without name"),
                    Size = (int?)message.Attribute("size") ?? throw new FormatException("message without size"),
                    Checksum = (uint?)message.Attribute("checksum") ?? throw new FormatException("message without checksum")
                };
                lock (definitions)
                    definitions[definition.Name] = definition;
            }
        }

        /// <summary>Forgets the loaded definitions (the plug-in that loaded them ends).</summary>
        public static void dispose()
        {
            lock (typeof(MessageFactory))
                instance = null;
        }
    }
}
