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
				throw new Exception("Can't find the Configuration: " + path);
			}
			Parse(text);
		}
		
		public void Parse(string text) 
		{
			XMLInStream stream = new XMLInStream(text);
			for(int index = 0; index < stream.ࢵ.ࣄ.Count; index++) {
				XMLNode node = stream.ࢵ.ࣄ[index];
				ReadNode(node, string.Empty);
			}
		}		
		
		private void ReadNode(XMLNode node, string prefix) 
		{
			// Top-level names stand alone; child b of a becomes a.b, the same key as attribute b
			// of a.
			string key = ((prefix.IsNullOrEmpty())? node.fld: (prefix + '.' + node.fld));
			
			// On a repeated key the first value stays; later ones only log a warning.
			if(!ࠁ.AddIfNotExist(key, node.fle)) {
				UnityEngine.Debug.LogWarning("XMLConfig.Read(): SameKey: " + key);
			}
			foreach(var attribute in node.ࡥ) {
				string attributeKey = key + '.' + attribute.Key;
				if(!ࠁ.AddIfNotExist(attributeKey, attribute.Value)) {
					UnityEngine.Debug.LogWarning("XMLConfig.Read(): SameKey: " + attributeKey);
				}
			}
			for(int index = 0; index < node.ࣄ.Count; index++) {
				XMLNode child = node.ࣄ[index];
				ReadNode(child, key);
			}
		}
	}
}
