// Stand-in for Brarovo.Framework.Common.XmlSerialization.Serializer of the maker's framework: writes an object
// as one element carrying cls="<type>, <assembly>", its public properties as camelCase child elements.
using System;
using System.Globalization;
using System.Xml;

namespace Brarovo.Framework.Common.XmlSerialization
{
    public static class Serializer
    {
        public static void SerializeToDocument(object value, XmlWriter writer, string rootElementName)
        {
            var type = value.GetType();
            writer.WriteStartDocument();
            writer.WriteStartElement(rootElementName);
            writer.WriteAttributeString("cls", type.FullName + ", " + type.Assembly.GetName().Name);
            foreach (var property in type.GetProperties())
            {
                var propertyValue = property.GetValue(value);
                if (propertyValue != null)
                    writer.WriteElementString(char.ToLowerInvariant(property.Name[0]) + property.Name.Substring(1), Convert.ToString(propertyValue, CultureInfo.InvariantCulture));
            }

            writer.WriteEndElement();
            writer.WriteEndDocument();
        }
    }
}
