using System;
using UnityEngine;
using Melvezo;

using WaterToss;

/// <summary>
/// Full-screen fades, plus a trivia backdrop overlay. While the screen is black, unused assets may
/// be unloaded and a forced GC run if reserved memory is over the limit.
/// </summary>
public class TransitionController : Module
{   
    #region Events
    public class FadeInOutRequest : MessageBase
    {
        public float FadeTime;
    }

    public class TriviaFadeInOutRequest : MessageBase
    {
        public float FadeTime;
        public int TableKey;
    }

    public class FadeOutDone : MessageBase
    {

    }

    public class FadeInDone : MessageBase
    {
        
    }
    #endregion

    #region Scene Injections
    [SceneInjection("Transition_Panel", "Fade_Sprite")]
    private Transform fadeTransform;
    [SceneInjection("Transition_Panel", "TriviaBG_Sprite")]
    private Transform triviaBGTransform;
    #endregion

    /// <summary>
    /// Not referenced by the code shown in this class.
    /// </summary>
    private const float OFFSET_GC_MEMORY_ENOUGH_SIZE = 3.0f;
    private const int GC_MEMORY_LIMIT_MEGA = 190;
    /// <summary>
    /// Korean mobile builds use a much lower threshold, 30 MB against 190 MB, so cleanup runs on
    /// nearly every fade there.
    /// </summary>
    private const int GC_MEMORY_LIMIT_MEGA_KOREA = 30;

    bool mFadeOutDone;

    float fadeTime;

    float mGCStartTime, mGCStartMemory;
    AsyncOperation mGCOp = null;

    #region Game Engine

    public override void Update()
    {
        WaitForGC();
    }

    #endregion

    #region Module Functions

    public override void OnRegistered()
    {
        fadeTransform.gameObject.SetActive(false);

        triviaBGTransform.gameObject.SetActive(false);
    }

    #endregion

    #region Fade

    public void FadeInOut(float fadeTime)
    {
        this.fadeTime = fadeTime;

        mFadeOutDone = false;

        fadeTransform.gameObject.SetActive(true);

        // Each half takes half of fadeTime; for example, 1.2s gives a 0.6s fade to black and 0.6s
        // back.
        var tween = TweenColor.Begin(fadeTransform.gameObject, fadeTime * 0.5f, Color.black);
        tween.from = Color.white;
        tween.method = UITweener.Method.EaseIn;
        EventDelegate.Add(tween.onFinished,
            () =>
            {
                mFadeOutDone = true;

                GameSystem.Dispatch(new FadeOutDone());

                // With no cleanup needed, the fade-in starts at once; otherwise Update starts it
                // once unloading has finished.
                if(!CollectGarbage())
                    BeginFadeIn();
            }, true);
    }

    public void TriviaFadeInOut(float fadeTime)
    {
        float fade_time = fadeTime;

        triviaBGTransform.gameObject.SetActive(true);

        // The trivia backdrop fades in over half of fadeTime, holds 3s, fades out over the other
        // half, then is deactivated.
        var tween = TweenAlpha.Begin(triviaBGTransform.gameObject, fade_time * 0.5f, 0);
        tween.from =  0;
        tween.to =  1;
        tween.delay = 0f;
        tween.method = UITweener.Method.EaseIn;
        EventDelegate.Add(tween.onFinished,
            () =>
            {
                var tween2 = TweenAlpha.Begin(triviaBGTransform.gameObject, fade_time * 0.5f, 1);
                tween2.from = 1;
                tween2.to = 0;
                tween2.method = UITweener.Method.EaseOut;
                tween2.delay = 3f;
                EventDelegate.Add(tween2.onFinished,
                    () =>
                    {
                        triviaBGTransform.gameObject.SetActive(false);
                    }, true);
            }, true);
    }
    #endregion

    #region Class & Handler
    [Handler]
    public void Handler_FadeRequest(FadeInOutRequest e)
    {
        FadeInOut(e.FadeTime);
    }

    [Handler]
    public void Handler_TriviaFadeRequest(TriviaFadeInOutRequest e)
    {
        TriviaFadeInOut(e.FadeTime);
    }
    #endregion

    #region GC
    void WaitForGC()
    {
        if(mGCOp == null)
            return;

        // The fade-in waits both for the unload to finish and for the fade to black, so the hitch
        // stays hidden.
        if(mGCOp.isDone && mFadeOutDone)
        {
            mGCOp = null;
            // Bytes to megabytes; for example, 209715200 bytes is 200 MB.
            float currentMemory = (float) Profiler.GetTotalReservedMemory() / 1024f / 1024f;

            Debug.Log("GC: " + mGCStartMemory + " / " + currentMemory + " / " + (Time.realtimeSinceStartup - mGCStartTime));

            BeginFadeIn();
        }
    }

    void BeginFadeIn()
    {
        TweenColor tween = TweenColor.Begin(fadeTransform.gameObject, fadeTime * 0.5f, Color.white);
        tween.from = Color.black;
        tween.method = UITweener.Method.EaseOut;
        EventDelegate.Add(tween.onFinished,
            () =>
            {
                fadeTransform.gameObject.SetActive(false);

                GameSystem.Dispatch(new FadeInDone());
            }, true);
    }

    bool CollectGarbage()
    {
        if(!IsMemoryOverGCLimit())
            return false;

        // The unload runs asynchronously and is polled in Update; the GC.Collect below runs at
        // once on the calling frame.
        mGCOp = Resources.UnloadUnusedAssets();
        System.GC.Collect(2, System.GCCollectionMode.Forced);

        mGCStartTime = Time.realtimeSinceStartup;
        mGCStartMemory = (float) Profiler.GetTotalReservedMemory() / 1024f / 1024f;
        return true;
    }

    bool IsMemoryOverGCLimit()
    {
        int GC_MEMORY_LIMIT = (LocaleConfig.IsKoreaMobileBuild ? GC_MEMORY_LIMIT_MEGA_KOREA : GC_MEMORY_LIMIT_MEGA);
        // The limit is in MB and converted to bytes here; 190 MB is 199229440 bytes, which fits in
        // an int.
        return Profiler.GetTotalReservedMemory() >= (GC_MEMORY_LIMIT * 1024 * 1024);
    }
    #endregion
}
