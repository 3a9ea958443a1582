using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// Applies the effect selected in effectType (as listed in the enum EffectType) to the
/// GameObject this widget lives on, and lets it be switched on and off.
/// </summary>
public class EffectsWidget : MonoBehaviour
{

    /// <summary>
    /// Define the different effects we support here
    /// </summary>
    public enum EffectType
    {
        Pulse
    }

    /// <summary>
    /// The effect type for this widget.
    /// </summary>
    public EffectType effectType;

    /// <summary>
    /// Base pulse values
    /// </summary>
    public float minValue = 1.0f;

    public float maxValue = 1.3f;
    public float duration = 0.4f;

    /// <summary>
    /// Cached values
    /// </summary>
    private Vector3 initialScale;

    private bool isActive; // prevent ToggleBehaviours issues when enabling/disabling tween behaviors
    public bool KeepGOActiveOnEffectsWidgetDeactivate; // only for special cases we don't want effects widget to handle visibility.

    /// <summary>
    /// Cache the initial scale, because we need it for the pulse animation
    /// </summary>
    void Awake()
    {
        initialScale = this.transform.localScale;
    }

    /// <summary>
    /// Because many widgets are always enabled on the GO, we need a specific case to disable when effects widgets
    /// are initially off without manually turning them off via the Deactivate method.
    /// Only disable if the widget is not attached to a MissionListenerWidget.
    /// </summary>
    void OnEnable()
    {
        // Objects that enable themselves before Activate has been called are switched off at once,
        // unless a MissionListenerWidget controls them.
        if (!isActive && gameObject.GetComponent<MissionListenerWidget>() == null)
            ToggleBehaviours(false);
    }

    void OnDisable()
    {
        // Disabling always counts as deactivation, so a pending tween coroutine will not restart
        // the pulse.
        isActive = false;
        transform.localScale = initialScale;
    }

    /// <summary>
    /// Public API for activating an effect
    /// </summary>
    public void Activate()
    {
        isActive = true;
        ToggleBehaviours(true);

        switch (effectType)
        {
            case EffectType.Pulse:
                ActivatePulseEffect();
                break;
        }
    }

    /// <summary>
    /// Public API for deactivating an effect
    /// </summary>
    public void Deactivate()
    {
        isActive = false;

        if (gameObject.activeInHierarchy && gameObject.GetComponent<MissionListenerWidget>() == null)
        {
            // Hides the object unless KeepGOActiveOnEffectsWidgetDeactivate is set.
            gameObject.SetActive(KeepGOActiveOnEffectsWidgetDeactivate);
        }

        TweenScale tweenScale = gameObject.GetComponent<TweenScale>();
        if (tweenScale != null)
        {
            // The callback is cleared before the destroy so a tween finishing this frame cannot
            // schedule another pulse.
            tweenScale.callback = null;
            tweenScale.enabled = false;
            Destroy(tweenScale);
            
            // HACK
            // tween scale modifies the scale of any sprites attached
            // so we have to fix it to keep the intiial scale
            SpriteScale spriteScale = gameObject.GetComponent<SpriteScale>();
            if (spriteScale != null)
                SpriteScale.FixScale(spriteScale);
            else
                transform.localScale = initialScale;
        }
    }

    /// <summary>
    /// Toggles all behaviours which AREN'T renderers. Use this when turning effects on / off.
    /// </summary>
    private void ToggleBehaviours(bool enable)
    {
        // make sure the gameobject is active before enabling its behaviours.
        if (enable && !gameObject.activeInHierarchy)
            gameObject.SetActive(true);

        // This includes this widget, so ToggleBehaviours(false) also disables it.
        MonoBehaviour[] behaviours = gameObject.GetComponents<MonoBehaviour>();

        for (int i = 0; i < behaviours.Length; i++)
        {
            if (behaviours[i].enabled != enable)
                behaviours[i].enabled = enable;
        }
    }

    /// <summary>
    /// Activates the pulse effect
    /// </summary>
    private void ActivatePulseEffect()
    {
        // set to initial scale because Tween won't do this for us
        transform.localScale = initialScale;
        DoPulseOut(gameObject);
    }

    /// <summary>
    /// Callback methods
    /// </summary>
    private void DoPulseOut(GameObject gameObject)
    {
        // Only x and y scale; z stays at its initial value. With initial scale 1 and maxValue 1.3,
        // the pulse peaks at 1.3 on x and y.
        Vector3 maxScale = new Vector3(initialScale.x * maxValue, initialScale.y * maxValue, initialScale.z);
        // Runs on a shared helper object rather than this one, so the coroutine keeps going when
        // this object is deactivated; isActive is checked after the wait.
        SimpleWaitAFrameThenCallback.instance.StartCoroutine(DoTweenScale(maxScale, UITweener.Method.EaseIn, DoPulseIn));
    }

    /// <summary>
    /// Callback methods, passed as the tween's finish callback
    /// </summary>
    private void DoPulseIn(GameObject gameObject)
    {
        Vector3 minScale = new Vector3(initialScale.x * minValue, initialScale.y * minValue, initialScale.z);
        SimpleWaitAFrameThenCallback.instance.StartCoroutine(DoTweenScale(minScale, UITweener.Method.EaseOut, DoPulseOut));
    }

    /// <summary>
    /// Begin the tween.
    /// </summary>
    private IEnumerator DoTweenScale(Vector3 endScale, UITweener.Method method, Action<GameObject> callWhenFinished)
    {
        // needed to make sure destroyed UITweeners have gotten purged NGUI's tweenlist, or else dupes/erros.
        yield return new WaitForEndOfFrame();
        // Deactivate clears isActive, so a tween queued during the wait frame is dropped and the
        // loop stops.
        if (isActive)
        {
            // Begin reuses or adds the TweenScale on this object; the pulse then loops by each
            // finish callback starting the opposite tween.
            TweenScale tweenScale = TweenScale.Begin(gameObject, duration, endScale);
            tweenScale.method = method;
            tweenScale.duration = duration;
            tweenScale.callback = callWhenFinished;
        }
    }
}
