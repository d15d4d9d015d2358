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
            writer.WriteStartDocument();
            WriteValue(value, writer, rootElementName);
            writer.WriteEndDocument();
        }

        private static void WriteValue(object value, XmlWriter writer, string name)
        {
            writer.WriteStartElement(name);
            var type = value.GetType();
            if (value is IConvertible)
            {
                writer.WriteString(value is bool flag ? XmlConvert.ToString(flag) : Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else
            {
                writer.WriteAttributeString("cls", type.FullName + ", " + type.Assembly.GetName().Name);
                foreach (var property in type.GetProperties())
                {
                    var propertyValue = property.CanRead && property.GetIndexParameters().Length == 0 ? property.GetValue(value) : null;
                    if (propertyValue != null)
                        WriteValue(propertyValue, writer, char.ToLowerInvariant(property.Name[0]) + property.Name.Substring(1));
                }
            }

            writer.WriteEndElement();
        }
    }
}
