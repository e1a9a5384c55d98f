/*
 * Looks up display texts by key in an XML file embedded in the assembly. The file is loaded once
 * in the static constructor, and a key that is not found is returned as its own text.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Xml;

namespace DC.XmlGenerator.Infrastructure
{
    public static class MessageProvider
    {
        private static readonly Dictionary<string,string> _messages = new Dictionary<string, string>();

        static MessageProvider()
        {
            var assembly = Assembly.GetExecutingAssembly();

            var document = new XmlDocument();
            using (var xmlStream = assembly.GetManifestResourceStream("DC.XmlGenerator.Resources.Messages.xml"))
            {
                // When the resource is missing, the dictionary stays empty and every Get returns
                // its argument.
                if (xmlStream != null)
                {
                    document.Load(xmlStream);
                    LoadDocument(document);
                }
            }
        }

        private static void LoadDocument(XmlDocument document)
        {
            if (document.DocumentElement == null)
                return;

            foreach (XmlNode node in document.DocumentElement)
            {
               // Each child of the root becomes one entry keyed by its element name. A repeated
               // name makes Add throw inside the static constructor, which surfaces as a
               // TypeInitializationException on first use.
               _messages.Add(node.Name, node.InnerText);
            }
        }

        public static string Get(string name)
        {
            if (_messages.TryGetValue(name, out var result))
                return result;
            else
                return name;
        }
    }

}
