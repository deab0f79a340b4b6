using System.Linq;
using System.Xml.Linq;

namespace Telbeno.Lmo.Helper
{
    public static class XElementExtensions
    {
        /// <summary>
        /// Whether two elements have the same name and the same attributes, whatever their
        /// children.
        /// </summary>
        public static bool CompareXElement(this XElement element, XElement other)
        {
            return other != null && element.Name == other.Name
                && element.Attributes().Count() == other.Attributes().Count()
                && element.Attributes().All(attribute => (string)other.Attribute(attribute.Name) == attribute.Value);
        }
    }
}
