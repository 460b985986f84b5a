using UnityEngine;

public class TimeGauge : MonoBehaviour
{
	/// <summary>
	/// The gauge stays inside 0.001 to 0.999 and never reaches the exact ends of the shader range.
	/// </summary>
	private const float MinGauge = 0.001f;
	private const float MaxGauge = 0.999f;
	private const float WarningLength = 5.0f;

	public UISprite BarSprite;
	private Material gaugeMaterial;
	private UISprite backgroundSprite;
	private bool isPlaying;
	private bool isWarned;
	private float elapsedTime;
	private float totalTime;
	private float warningTime;
	private float gauge = MinGauge;

	public float Gauge
	{
		get { return gauge; }
	}

	public bool IsPlaying
	{
		get { return isPlaying; }
	}

	public bool IsWarned
	{
		get { return isWarned; }
	}

	public float ElapsedTime
	{
		get { return elapsedTime; }
	}

	private void Start()
	{
		UpdateMaterial();
		SetGauge(gauge);
		Transform backgroundTransform = transform.FindChild("Background_Sprite");
		if (backgroundTransform != null)
			backgroundSprite = backgroundTransform.GetComponent<UISprite>();
	}

	public void Start(float timeToPlay, bool warnBeforeEnd = false)
	{
		isPlaying = true;
		isWarned = false;
		elapsedTime = 0.0f;
		gauge = MinGauge;
		totalTime = timeToPlay;
		warningTime = warnBeforeEnd ? WarningLength : 0.0f;
		// A length below 0.001 shows a full gauge at once and never plays.
		if (timeToPlay < MinGauge)
		{
			gauge = MaxGauge;
			isPlaying = false;
		}
		SetGauge(gauge);
		if (backgroundSprite != null)
			backgroundSprite.color = Color.white;
	}

	public void Advance(float deltaTime)
	{
		if (!isPlaying) return;

		elapsedTime += deltaTime;
		// For a 15 second run, 6 seconds elapsed gives a gauge of 0.4. The run ends once the gauge
		// passes 0.999.
		gauge = elapsedTime / totalTime;
		if (MaxGauge < gauge)
		{
			gauge = MaxGauge;
			isPlaying = false;
		}
		SetGauge(gauge);

		// The warning fires once, when under 5 seconds remain. For 15 seconds that is after 10
		// seconds.
		if (0.0f < warningTime && !isWarned && totalTime - elapsedTime < warningTime)
		{
			isWarned = true;
			if (backgroundSprite != null)
				backgroundSprite.color = Color.red;
			MasterAudio.PlaySound("Item_Clock_Done");
		}
	}

	private void UpdateMaterial()
	{
		if (BarSprite == null) return;
		UISpriteData atlasSprite = BarSprite.GetAtlasSprite();
		if (atlasSprite == null) return;
		Rect outerUV = new Rect(atlasSprite.x, atlasSprite.y,
									 atlasSprite.width, atlasSprite.height);
		// Atlas pixel rect to 0–1 texture coordinates, so the shader samples only the bar sprite.
		outerUV = NGUIMath.ConvertToTexCoords(outerUV, BarSprite.mainTexture.width, BarSprite.mainTexture.height);
		gaugeMaterial = GetComponentInChildren<Renderer>().material;
		gaugeMaterial.SetTexture("_GaugeTex", BarSprite.mainTexture);
		gaugeMaterial.SetVector("_GaugeUV", new Vector4(outerUV.x, outerUV.y, outerUV.width, outerUV.height));
	}

	private void SetGauge(float value)
	{
		if (gaugeMaterial == null) return;
		gaugeMaterial.SetFloat("_Gauge", value);
	}
}
