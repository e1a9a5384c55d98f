/*
 * Finds an attribute by local name alone, ignoring its namespace; a missing attribute yields an
 * empty string rather than null.
 */
using System.Linq;
using System.Xml.Linq;

namespace WpfCommonInstaller
{
    public class XmlHelper
    {
        public string GetAttributeValue(XElement xElement, string name)
        {
            var attr = xElement.Attributes().FirstOrDefault(a => a.Name.LocalName == name);
            return attr?.Value ?? string.Empty;
        }
    }
}
