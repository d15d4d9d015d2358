using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace velvoBex.Net.UpgradeTool.Core.Common
{
    /// <summary>
    /// Helpers over the stored entity XML: fields are child elements named after the field,
    /// a list is &lt;name&gt;&lt;i&gt;..&lt;/i&gt;..&lt;/name&gt;, a dictionary is &lt;name&gt;&lt;k&gt;..&lt;/k&gt;&lt;v&gt;..&lt;/v&gt;..&lt;/name&gt;.
    /// </summary>
    internal static class XElementExtensions
    {
        private const string ListItemName = "i";
        private const string KeyName = "k";
        private const string ValueName = "v";

        /// <summary>Items of the list field; empty when the field is absent.</summary>
        public static IEnumerable<XElement> GetList(this XElement xml, string name)
        {
            // The items are copied to a list, so callers can rename, replace or remove them while
            // iterating.
            return xml.Element(name)?.Elements().ToList() ?? new List<XElement>();
        }

        /// <summary>Entities of a collection field, stored either as a list or as a dictionary id → entity.</summary>
        public static IEnumerable<XElement> GetEntities(this XElement xml, string name)
        {
            // For a list field this yields the <i> items. For a dictionary field it drops the <k>
            // keys and yields only the <v> entities.
            return xml.GetList(name).Where(element => element.Name != KeyName).ToList();
        }

        /// <summary>Key and value elements of the dictionary field; empty when the field is absent.</summary>
        public static IEnumerable<KeyValuePair<XElement, XElement>> GetDictionary(this XElement xml, string name)
        {
            var pairs = new List<KeyValuePair<XElement, XElement>>();
            XElement key = null;
            // A <k> with no following <v> is overwritten by the next <k>. A <v> with no pending
            // key is skipped, and any other element name is ignored.
            foreach (var element in xml.GetList(name))
            {
                if (element.Name == KeyName)
                {
                    key = element;
                }
                else if (element.Name == ValueName && key != null)
                {
                    pairs.Add(new KeyValuePair<XElement, XElement>(key, element));
                    key = null;
                }
            }

            return pairs;
        }

        /// <summary>Renames the child element in place; does nothing when it is absent.</summary>
        public static void RenameElement(this XElement xml, string oldName, string newName)
        {
            var element = xml.Element(oldName);
            if (element != null)
                element.Name = newName;
        }

        public static void AddListElement(this XElement list, string value)
        {
            list.Add(new XElement(ListItemName, value));
        }
    }
}
