using UnityEngine;

public abstract class LocalXmlStorage : LocalStorage
{
	protected abstract void Serialize(XMLOutStream stream);
	protected abstract void Deserialize(XMLInStream stream);

	protected LocalXmlStorage()
	{
	}

	public override bool Save()
	{
		XMLOutStream stream = new XMLOutStream();
		this.Serialize(stream);
		string result = stream.Serialize();

		return Melvezo.ResourcesEx.SaveTextToHDD(Name, result, null);
	}
	public override bool Load()
	{
		// A missing file, an empty file or text that does not parse as a document all return
		// false, so Deserialize only ever sees a parsed document.
		string content = Melvezo.ResourcesEx.LoadTextFromHDD(Name);
		if (content == null) return false;
		if (content.Length == 0) return false;

		XMLInStream stream = new XMLInStream(content);
		if (stream.Document == null) return false;
		this.Deserialize(stream);

		return true;
	}
}
