using System;
using System.Collections.Generic;
using UnityEngine;
using Melvezo;

/// <summary>
/// Caches easing curves by type and builds each one on first use.
/// </summary>
public class CurveDB
{
    public enum Type
    {
        None,
        ElasticIn,
        ElasticOut,
        BackIn,
        BackOut,
        CubicInOut,
        CubicOut,
        StrongIn,
        StrongOut
    }

    /// <summary>
    /// This is not synchronized. It assumes calls come from the main thread only.
    /// </summary>
    private static Dictionary<Type, AnimationCurve> curves = new Dictionary<Type, AnimationCurve>();

    /// <summary>
    /// Returns null for None, and None is never cached. Every other type is built once and then
    /// shared, so callers must not modify the returned curve.
    /// </summary>
    public static AnimationCurve GetCurve(Type type)
    {
        AnimationCurve curve = curves.GetOrDefault(type);
        if (curve == null && type != Type.None)
        {
            curve = CreateCurve(type);
            curves.Add(type, curve);
        }
        return curve;
    }

    private static AnimationCurve CreateCurve(Type type)
    {
        switch (type)
        {
            case Type.None:
                return (null);

            case Type.ElasticIn:
                return ElasticIn();

            case Type.ElasticOut:
                return ElasticOut();

            case Type.BackIn:
                return BackIn();

            case Type.BackOut:
                return BackOut();

            case Type.CubicInOut:
                return CubicInOut();

            case Type.CubicOut:
                return CubicOut();

            case Type.StrongIn:
                return StrongIn();

            case Type.StrongOut:
                return StrongOut();
        }
        // Reached only for values outside the enum.
        throw new ArgumentOutOfRangeException();
    }
    
    /// <summary>
    /// Every type except None currently returns the same elastic-out shape.
    /// </summary>
    private static AnimationCurve ElasticIn()
    {
        return (ElasticOut());
    }

    private static AnimationCurve ElasticOut()
    {
        AnimationCurve curve = new AnimationCurve();
        // The end keys pass 10 as the tangent mode, while the middle keys use 0.
        curve.AddKey(CreateKeyframe(0.0f, 0.001610279f, 3.928483f, 3.928483f, 10));
        curve.AddKey(CreateKeyframe(0.2695788f, 1.060646f, 0.0f, 0.0f, 0));
        curve.AddKey(CreateKeyframe(0.4179266f, 0.9500823f, 0.0f, 0.0f, 0));
        curve.AddKey(CreateKeyframe(0.5652968f, 1.029231f, 0.0f, 0.0f, 0));
        curve.AddKey(CreateKeyframe(0.7100141f, 0.9794687f, 0.3733282f, 0.3733282f, 0));
        curve.AddKey(CreateKeyframe(0.8421234f, 1.004973f, -0.3266788f, -0.3266788f, 0));
        curve.AddKey(CreateKeyframe(1.0f, 1.00161f, 0.02129927f * -1.0f, 0.02129927f * -1.0f, 10));
        return (curve);
    }

    private static AnimationCurve BackIn()
    {
        return (ElasticOut());
    }

    private static AnimationCurve BackOut()
    {
        return (ElasticOut());
    }

    private static AnimationCurve CubicInOut()
    {
        return (ElasticOut());
    }

    private static AnimationCurve CubicOut()
    {
        return (ElasticOut());
    }

    private static AnimationCurve StrongOut()
    {
        return (ElasticOut());
    }

    private static AnimationCurve StrongIn()
    {
        return (ElasticOut());
    }

    /// <summary>
    /// The mode is assigned through the legacy tangentMode field as a raw int.
    /// </summary>
    private static Keyframe CreateKeyframe(
        float time,
        float value,
        float leftRatio,
        float rightRatio,
        int mode)
    {
        Keyframe key = new Keyframe(time, value, leftRatio, rightRatio);
        key.tangentMode = mode;
        return (key);
    }
}
