/*
 * Saves and loads a subclass's state as XML text stored under Name. Save has the subclass write
 * into an XMLOutStream and passes the resulting string to ResourcesEx. Load reads the text back,
 * parses it, and hands the stream to the subclass's Deserialize.
 */
using UnityEngine;
using Melvezo;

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

		bool saved = Melvezo.ResourcesEx.SaveTextToHDD(Name, result, null);
		if (saved) Debug.Log("LocalXmlStorage: saved " + Name);
		return saved;
	}
	public override bool Load()
	{
		string content = Melvezo.ResourcesEx.LoadTextFromHDD(Name);
		// Missing text, empty text and text that doesn't parse into a Document all return false
		// before Deserialize runs, so the subclass's current state is left as it was.
		if (content == null) return false;
		if (content.Length == 0) return false;

		XMLInStream stream = new XMLInStream(content);
		if (stream.Document == null) return false;
		this.Deserialize(stream);
		Debug.Log("LocalXmlStorage: loaded " + Name);

		return true;
	}
}
