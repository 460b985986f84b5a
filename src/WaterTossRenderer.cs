using UnityEngine;
using Melvezo;
using WaterToss;

/// <summary>
/// Shows the water of the stage in play: the water surface at the stage's water level, and the
/// scratched glass of the stage in front of the tank.
/// </summary>
public class WaterTossRenderer : Module
{
	// Height of the tank the water level is a ratio of (the WaterTank's water column).
	private const float TankHeight = 8.0f;

	[SceneInjection("3DRoot", "ParticleBasis", "BlobCollision_Surface")]
	private Transform waterSurface;

	[SceneInjection("3DRoot", "GlassScratch")]
	private Renderer glassScratch;

	public void SetupStage(GameData.City city)
	{
		Vector3 surface = waterSurface.localPosition;
		waterSurface.localPosition = new Vector3(surface.x, city.waterLevel * TankHeight, surface.z);

		// A stage without a scratch image shows clear glass.
		bool scratched = !string.IsNullOrEmpty(city.glassScratchImageName);
		glassScratch.gameObject.SetActive(scratched);
		Material glass = glassScratch.material;
		if (scratched && glass != null)
			glass.mainTexture = Repository.Find(city.glassScratchImageName) as Texture;

		Debug.Log(string.Format("WaterTossRenderer.SetupStage(): stage {0}, water level {1}, glass {2}",
			city.stage, city.waterLevel, scratched ? city.glassScratchImageName : "clear"));
	}
}
