using System;
using System.Collections.Generic;
using Melvezo;
using UnityEngine;

//============================================================
public class UIETween : MonoBehaviour
  {
  /// <summary>
  /// Pressed and Released both come from OnPress, split by its flag.
  /// </summary>
  public enum SourceEvent {Pressed, Released, Clicked}

  public enum TargetProperty {Scale, Rotation, Position, Color, Alpha}

  //============================================================
  [Serializable]
  public class Action
    {
    public SourceEvent    GenerationEvent;

    public TargetProperty Target;
    public Vector3        From;
    public Vector3        To;

    public float          Delay;
    public float          Duration;

    public CurveDB.Type   CurveType;
    public AnimationCurve Curve;
    public float          From_Alpha=1.0f;
    public float          To_Alpha=1.0f;
    public Color          From_Color = Color.white;
    public Color          To_Color = Color.white;

    public Quaternion     From_Rotation = Quaternion.identity;
    public Quaternion     To_Rotation = Quaternion.identity;
    }

  public List<Action> Actions = new List<Action>();

  //============================================================
  void OnClick()
    {
    for( int ii=0; ii<Actions.Count; ++ii )
      {
      Action action = Actions[ii];
      if( action.GenerationEvent==SourceEvent.Clicked )
        Execute(action);
      }
    }

  void OnPress(bool isPressed)
    {
    // Every action matching the event runs, in list order.
    SourceEvent evt = isPressed? SourceEvent.Pressed: SourceEvent.Released;

    for( int ii=0; ii<Actions.Count; ++ii )
      {
      Action action = Actions[ii];
      if( action.GenerationEvent==evt )
        Execute(action);
      }
    }

  //============================================================
  void Execute(Action action)
    {
    switch( action.Target )
      {
      case TargetProperty.Scale:
        ExecuteScaleTween(action);
        break;

      case TargetProperty.Rotation:
        ExecuteRotationTween(action);
        break;

      case TargetProperty.Position:
        ExecutePositionTween(action);
        break;

      case TargetProperty.Color:
        ExecuteColorTween(action);
        break;

      case TargetProperty.Alpha:
        ExecuteAlphaTween(action);
        break;

      default:
        // Thrown only for a TargetProperty value outside the enum.
        throw new ArgumentOutOfRangeException();
      }
    }

  //============================================================
  void ExecuteScaleTween(Action action)
    {
    // Begin sets the target and restarts the tween; from is overwritten afterwards so playback
    // starts at From.
    TweenScale tween =TweenScale.Begin(gameObject, action.Duration, action.To);
    tween.delay = action.Delay;

    tween.from = action.From;
    tween.method = UITweener.Method.Linear;

    SetCurve(action, tween);
    }

  //============================================================
  void ExecuteRotationTween(Action action)
  {
    TweenRotation tween =TweenRotation.Begin(gameObject, action.Duration, action.To_Rotation);
    tween.delay = action.Delay;

    // TweenRotation takes Euler angles for from, while Begin takes a Quaternion target.
    tween.from = action.From_Rotation.eulerAngles;
    tween.method = UITweener.Method.Linear;

    SetCurve(action, tween);
  }

  //============================================================
  void ExecutePositionTween(Action action)
    {
    TweenPosition tween = TweenPosition.Begin(gameObject, action.Duration, action.To);
    tween.delay = action.Delay;

    tween.from = action.From;
    tween.method = UITweener.Method.Linear;

    SetCurve(action, tween);
    }

  //============================================================
  void ExecuteColorTween(Action action)
    {
    TweenColor tween = TweenColor.Begin(gameObject, action.Duration, action.To_Color);
    tween.delay = action.Delay;

    tween.from = action.From_Color;
    tween.method = UITweener.Method.Linear;

    SetCurve(action, tween);
    }

  //============================================================
  void ExecuteAlphaTween(Action action)
    {
    TweenAlpha tween = TweenAlpha.Begin(gameObject, action.Duration, action.To_Alpha);
    tween.delay = action.Delay;

    tween.from = action.From_Alpha;
    tween.method = UITweener.Method.Linear;

    SetCurve(action, tween);
    }

  //============================================================
  void SetCurve(Action action, UITweener tween)
    {
    // A curve from CurveDB takes precedence; the inspector Curve is used only when GetCurve
    // returns null.
    tween.animationCurve = CurveDB.GetCurve(action.CurveType) ?? action.Curve;
    }
  }
