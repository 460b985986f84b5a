using System.Collections.Generic;
using UnityEngine;
using Melvezo;
using WaterToss;

/// <summary>
/// Texture cache for costumes, stage backgrounds and tutorial pictures, loaded from Resources.
/// Costume textures are kept per cache group (the screen that shows them) until that group lets
/// them go.
/// </summary>
public class BackgroundController : Module
{
	private const string CostumeFolder = "Costumes/";
	private const string BackgroundFormat = "Backgrounds/Background{0:D3}";
	private const string TutorialFormat = "Tutorials/Tutorial{0:D2}";

	private Dictionary<string, Dictionary<string, Texture2D>> costumes = new Dictionary<string, Dictionary<string, Texture2D>>();
	private Dictionary<int, Texture2D> backgrounds = new Dictionary<int, Texture2D>();

	/// <summary>The costume's texture, loaded once per cache group; null when there is none.</summary>
	public Texture2D GetCostumeTexture(string name, string cacheGroup)
	{
		if (string.IsNullOrEmpty(name))
			return null;

		Dictionary<string, Texture2D> group;
		if (costumes.TryGetValue(cacheGroup, out group) == false)
		{
			group = new Dictionary<string, Texture2D>();
			costumes.Add(cacheGroup, group);
		}

		Texture2D texture;
		if (group.TryGetValue(name, out texture) == false)
		{
			texture = Resources.Load<Texture2D>(CostumeFolder + name);
			if (texture != null)
				group.Add(name, texture);
		}
		return texture;
	}

	public void RemoveCachedCostume(string name, string cacheGroup)
	{
		Dictionary<string, Texture2D> group;
		if (costumes.TryGetValue(cacheGroup, out group))
			group.Remove(name);
	}

	public void RemoveCachedCostumes(string cacheGroup)
	{
		costumes.Remove(cacheGroup);
	}

	/// <summary>The city picture behind a stage's selection window; null when the stage has none.</summary>
	public Texture2D FindBackgroundTexture(int stage)
	{
		Texture2D texture;
		if (backgrounds.TryGetValue(stage, out texture) == false)
		{
			texture = Resources.Load<Texture2D>(string.Format(BackgroundFormat, stage));
			backgrounds.Add(stage, texture);
		}
		return texture;
	}

	/// <summary>The tutorial picture numbered in the city table (GameData.City.tutorialImage).</summary>
	public Texture2D GetTutorialTexture(int tutorialImage)
	{
		if (tutorialImage <= 0)
			return null;
		return Resources.Load<Texture2D>(string.Format(TutorialFormat, tutorialImage));
	}
}
