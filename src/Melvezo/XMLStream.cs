using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Melvezo
{
	// XML 노드: 이름, 텍스트 값, 속성, 자식
	public class XMLNode
	{
		public string Name;
		public string Value;
		public List<KeyValuePair<string, string>> Attributes = new List<KeyValuePair<string, string>>();
		public List<XMLNode> Children = new List<XMLNode>();

		public XMLNode(XmlElement element) {
			Name = element.Name;
			foreach(XmlAttribute attribute in element.Attributes) {
				Attributes.Add(new KeyValuePair<string, string>(attribute.Name, attribute.Value));
			}
			foreach(XmlNode child in element.ChildNodes) {
				if(child is XmlElement) {
					Children.Add(new XMLNode((XmlElement)child));
				}
				else if(child is XmlText || child is XmlCDataSection) {
					// Text and CDATA pieces are joined in document order. Value stays null when
					// the element has neither, and comments and whitespace nodes are skipped.
					Value += child.Value;
				}
			}
		}
	}


	// XML 읽기 스트림: 현재 요소를 가리키는 커서. 처음에는 문서의 루트 요소.
	public class XMLInStream
	{
		public XmlDocument Document;
		private XmlElement current;
		private Stack<XmlElement> parents = new Stack<XmlElement>();

		public XMLInStream(string text) {
			try {
				Document = new XmlDocument();
				Document.LoadXml(text);
				current = Document.DocumentElement;
			}
			catch(XmlException e) {
				// Malformed text only logs a warning and leaves Document null, so callers can test
				// Document before reading.
				UnityEngine.Debug.LogWarning("XMLInStream: " + e.Message);
				Document = null;
			}
		}

		/// <summary>
		/// A sub-stream has its own empty parent stack, so End on it without a matching Start
		/// throws.
		/// </summary>
		private XMLInStream(XmlElement element) {
			Document = element.OwnerDocument;
			current = element;
		}

		public XMLNode Root { get { return new XMLNode(current); } }

		public bool Has(string childName) {
			// The indexer finds the first child element with that name, or null.
			return current[childName] != null;
		}

		public void Start(string childName) {
			parents.Push(current);
			// Start on a child that is absent leaves current null, so Has should be checked first.
			current = current[childName];
		}

		public void End() {
			// Each End must pair with an earlier Start on this stream.
			current = parents.Pop();
		}

		// One stream per child element of the current element.
		public List<XMLInStream> SubStreamList {
			get {
				List<XMLInStream> list = new List<XMLInStream>();
				foreach(XmlNode child in current.ChildNodes) {
					if(child is XmlElement) {
						list.Add(new XMLInStream((XmlElement)child));
					}
				}
				return list;
			}
		}

		public void Attribute(string name, out string value) {
			if(!current.HasAttribute(name)) {
				throw new Exception("XMLInStream.Attribute(): Missing: " + current.Name + "." + name);
			}
			value = current.GetAttribute(name);
		}

		// The value stays as it was when the attribute is absent.
		public void AttributeOptional(string name, ref string value) {
			if(current.HasAttribute(name)) {
				value = current.GetAttribute(name);
			}
		}

		public void AttributeOptional(string name, ref int value) {
			if(current.HasAttribute(name)) {
				// Invariant culture makes "1.5" parse the same under every device locale.
				// Malformed text throws a FormatException.
				value = int.Parse(current.GetAttribute(name), CultureInfo.InvariantCulture);
			}
		}

		public void AttributeOptional(string name, ref float value) {
			if(current.HasAttribute(name)) {
				value = float.Parse(current.GetAttribute(name), CultureInfo.InvariantCulture);
			}
		}

		public void AttributeOptional(string name, ref bool value) {
			if(current.HasAttribute(name)) {
				value = current.GetAttribute(name).IsBoolTrueString();
			}
		}
	}


	// XML 쓰기 스트림
	public class XMLOutStream
	{
		private XmlDocument document = new XmlDocument();
		private XmlNode current;

		public XMLOutStream() {
			current = document;
		}

		public void Start(string element) {
			// The first Start creates the document element. XmlDocument accepts only one, so a
			// second top-level Start throws.
			current = current.AppendChild(document.CreateElement(element));
		}

		public void End() {
			current = current.ParentNode;
		}

		public void Attribute(string name, string value) {
			((XmlElement)current).SetAttribute(name, value);
		}

		public void Attribute(string name, int value) {
			Attribute(name, value.ToString(CultureInfo.InvariantCulture));
		}

		public void Attribute(string name, float value) {
			// "R" writes a float that parses back to the same value with the invariant culture, as
			// AttributeOptional reads it.
			Attribute(name, value.ToString("R", CultureInfo.InvariantCulture));
		}

		public void Attribute(string name, bool value) {
			Attribute(name, value ? "true" : "false");
		}

		public string Serialize() {
			return document.OuterXml;
		}
	}
}
