// Stand-in for Mono.Xml.SecurityParser from the engine's Mono runtime, which no package serves:
// it parses the text with System.Xml and builds the SecurityElement tree of the document's root.
using System.Security;
using System.Xml;

namespace Mono.Xml
{
	public class SecurityParser
	{
		private SecurityElement root;

		public void LoadXml(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			root = ToElement(doc.DocumentElement);
		}

		public SecurityElement ToXml()
		{
			return root;
		}

		// SecurityElement keeps attributes and text escaped and unescapes them when they are read.
		private static SecurityElement ToElement(XmlElement node)
		{
			SecurityElement elem = new SecurityElement(node.Name);
			foreach (XmlAttribute attr in node.Attributes) {
				elem.AddAttribute(attr.Name, SecurityElement.Escape(attr.Value));
			}
			string text = null;
			foreach (XmlNode child in node.ChildNodes) {
				if (child is XmlElement) {
					elem.AddChild(ToElement((XmlElement)child));
				}
				else if (child is XmlText || child is XmlCDataSection) {
					text += child.Value;
				}
			}
			if (text != null) {
				elem.Text = SecurityElement.Escape(text);
			}
			return elem;
		}
	}
};
