using UnityEngine;
using Melvezo;

/// <summary>
/// Debug overlay showing frame rate and screen size, and exposing two labels and a texture through
/// static fields.
/// </summary>
public class DebugUIController : Module
{
    public static UILabel Debug01_Label;
    public static UILabel Debug02_Label;
    public static UITexture Debug01_Texture;

    [Injection]
    FpsModule m_FpsModule;

    [SceneInjection("DebugUI_Panel", "FPS_Label")]
    UILabel m_FpsLabel;

    [SceneInjection("DebugUI_Panel", "Debug01_Label")]
    UILabel m_Debug01_Label;

    [SceneInjection("DebugUI_Panel", "Debug02_Label")]
    UILabel m_Debug02_Label;

    [SceneInjection("DebugUI_Panel", "Debug01_Texture")]
    UITexture m_Debug01_Texture;

    public override void Update()
    {
        UpdateFps();
    }

    public override void OnRegistered()
    {
        // Static copies let other code write to the debug widgets without an injected reference;
        // they stay set even when hidden in retail builds.
        Debug01_Label = m_Debug01_Label;
        Debug02_Label = m_Debug02_Label;
        Debug01_Texture = m_Debug01_Texture;
        m_Debug01_Texture.gameObject.SetActive(false);
        // Retail builds hide every label, so UpdateFps does nothing there once the label is
        // disabled.
        if (GameSystem.config.GetBool("Retail") == true)
        {
            m_FpsLabel.gameObject.SetActive(false);
            m_Debug01_Label.gameObject.SetActive(false);
            m_Debug02_Label.gameObject.SetActive(false);
        }
    }

    void UpdateFps()
    {
        // Text is written only when the FPS module reports a value and the label is live, e.g.
        // "59.8\n1080x1920".
        if (m_FpsLabel.enabled == true && this.m_FpsModule.Updated == true)
        {
            m_FpsLabel.text = string.Format("{0}\n{1}x{2}",
                this.m_FpsModule.Fps.ToString("f1"),
                Screen.width,
                Screen.height);
        }
    }
}
