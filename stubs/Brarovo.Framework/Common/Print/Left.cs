// Stand-in for Brarovo.Framework.Common.Print.Tags.Xml.Left: the <left> tag of cheque markup.
using System.Xml.Linq;

namespace Brarovo.Framework.Common.Print.Tags.Xml
{
    public class Left : XElement
    {
        public Left(params object[] content) : base("left", content)
        {
        }
    }
}
