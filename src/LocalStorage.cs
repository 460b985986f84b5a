using UnityEngine;

/// <summary>
/// A save file under Application.persistentDataPath. Subclasses name the file and write it.
/// </summary>
public abstract class LocalStorage
{
	public abstract string FileName { get; }

	public string FullPath
	{
		get { return System.IO.Path.Combine(Application.persistentDataPath, FileName); }
	}

	public string Name
	{
		get { return FullPath; }
	}

	public abstract bool Save();
	public abstract bool Load();
}
