/*
 * Reads XML text and flattens its element tree depth-first into dotted keys in MapList. Each
 * element's value is stored under its path and each attribute under path.attribute. Duplicate keys
 * keep the first value and log a warning.
 */
using System;

namespace Melvezo
{
	public class XMLConfig : Config
	{
		public XMLConfig() {
		}
	
		public void LoadFromHDD(string path) 
		{
			string text = ResourcesEx.LoadTextFromHDD(path);
			if(text == null) {
				// A missing file stops loading before any parsing.
				throw new Exception("Can't find the Configuration: " + path);
			}
			Parse(text);
		}
		
		public void Parse(string text) 
		{
			XMLInStream stream = new XMLInStream(text);
			for(int index = 0; index < stream.Root.Children.Count; index++) {
				XMLNode node = stream.Root.Children[index];
				ReadNode(node, string.Empty);
			}
		}		
		
		private void ReadNode(XMLNode node, string prefix) 
		{
			// Top-level nodes get an empty prefix, so child b of a becomes a.b.
			string key = ((prefix.IsNullOrEmpty())? node.Name: (prefix + '.' + node.Name));
			
			if(!MapList.AddIfNotExist(key, node.Value)) {
				UnityEngine.Debug.LogWarning("XMLConfig.Read(): SameKey: " + key);
			}
			foreach(var attribute in node.Attributes) {
				string attributeKey = key + '.' + attribute.Key;
				if(!MapList.AddIfNotExist(attributeKey, attribute.Value)) {
					UnityEngine.Debug.LogWarning("XMLConfig.Read(): SameKey: " + attributeKey);
				}
			}
			for(int index = 0; index < node.Children.Count; index++) {
				XMLNode child = node.Children[index];
				ReadNode(child, key);
			}
		}
	}
}
