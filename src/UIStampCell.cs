using UnityEngine;
using WaterToss;
using static WaterToss.GameData;

/// <summary>
/// Passport stamp for one stage, showing stage number, English city name and a stamp variant.
/// </summary>
public class UIStampCell : MonoBehaviour {

    #region Constants

    const string STAMP_FORMAT = "Stamp_Immigration{0}";

    const int STAMP_TYPE_COUNT = 4;

    #endregion

    #region public, protected

    public UISprite stampSprite;
    public UILabel stageLabel;
    public UILabel countryLabel;
    public UISprite imageSprite;

    #endregion

    #region Private

    static readonly Color STAMP_TEXT_COLOR = Melvezo.ColorEx.FromInt(70, 107, 116);

    #endregion

    public void SetStampInfo(int stageId , City city , int unloadCount , bool isCurrentStamp)
    {
        stageLabel.text = stageId.ToString();
        countryLabel.text = city.name;
        imageSprite.gameObject.SetActive(isCurrentStamp);

        stageLabel.color = STAMP_TEXT_COLOR;
        countryLabel.color = STAMP_TEXT_COLOR;

        stampSprite.gameObject.SetActive(true);

        SetRandomStamp(unloadCount);
    }

    void SetRandomStamp(int unloadCount)
    {
        // Sprite names are 1-based, so unloadCount 0 gives "Stamp_Immigration1"; unloadCount
        // is wrapped by STAMP_TYPE_COUNT so it always names an existing variant.
        stampSprite.spriteName = string.Format(STAMP_FORMAT, unloadCount % STAMP_TYPE_COUNT + 1);

        // Applied after the sprite name is set, then MakePixelPerfect resizes to the chosen
        // sprite.
        RandomStampMaker.Instance.ApplyRandomStamp(stampSprite);
        stampSprite.MakePixelPerfect();
    }
}
