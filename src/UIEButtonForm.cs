/*
 * Tints the labels of a list of widgets to match a normal, pressed or disabled button state. The
 * state changes in response to OnPress and OnClick messages, the enabled property and Inspector
 * edits. Awake runs Init once, and Init caches a UIImageButton and fills an empty widget list with
 * this object's own label. Every state change goes through SetState, which recolors the labels and
 * copies isEnable onto the cached image button.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIEButtonForm : MonoBehaviour
{
    public enum StateType
    {
        Nornal,
        Pressed,
        Disabled,
    }

    public float duration = 0;

    public Color nornal = new Color(0F, 255F, 0F, 1F);
    public Color pressed = new Color(0F, 0F, 255F, 1F);
    public Color disabled = new Color(225F, 0F, 0F, 1F);
    public bool isEnable = true;
    public List<UIWidget> widgetList = new List<UIWidget>();

    bool isInit;
    UIImageButton imageButton;

    void Awake()
    {
        if (!isInit)
        {
            isInit = true;
            Init();
        }
    }

    void Init()
    {
        imageButton = GetComponent<UIImageButton>();

        // Only when no widgets were assigned does the label on this same object become the single
        // target; with neither, UpdateColor returns at once.
        if (widgetList.Count <= 0)
        {
            UILabel label = GetComponent<UILabel>();
            if (label != null)
                widgetList.Add(GetComponent<UILabel>());
        }

        // Starts in the normal color even if isEnable is false, though the image button is still
        // disabled; the disabled color appears only via enabled or OnValidate.
        SetState(StateType.Nornal);
    }

    void SetState(StateType state)
    {
        UpdateColor(state);

        if (imageButton != null) 
            imageButton.isEnabled = isEnable;
    }

    void UpdateColor(StateType state)
    {
        if (widgetList.Count < 1)
            return;

        Color color;
        switch (state)
        {
            case StateType.Disabled:
                color = disabled;
                break;
            case StateType.Pressed:
                color = pressed;
                break;
            case StateType.Nornal:
            default:
                color = nornal;
                break;
        }

        for (int i = 0; i < widgetList.Count; i++)
        {
            UIWidget widget = widgetList[i];
            if (widget == null)
                continue;

            // Null entries are skipped, and a widget whose object has no UILabel keeps its color.
            UILabel label = widget.gameObject.GetComponent<UILabel>();
            if (label != null)
                label.color = color;
        }
    }

	public bool enabled
    {
        get
        {
            return isEnable;
        }
        set
        {
            // Storing the flag before SetState matters because SetState pushes isEnable to the
            // image button.
            isEnable = value;

            if (value)
                SetState(StateType.Nornal);
            else
                SetState(StateType.Disabled);
        }
    }
    void OnClick()
    {
        // While disabled, presses and clicks are ignored so the disabled color stays.
        if (!isEnable)
            return;

        SetState(StateType.Nornal);
    }

    void OnPress(bool isDown)
    {
        if (!isEnable)
            return;

        if (isDown)
            SetState(StateType.Pressed);
        else
            SetState(StateType.Nornal);
    }

    /// <summary>
    /// May run before Init has cached imageButton; SetState's null check covers that.
    /// </summary>
    void OnValidate()
    {
        if (isEnable)
            SetState(StateType.Nornal);
        else
            SetState(StateType.Disabled);
    }
}
