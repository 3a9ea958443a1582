/*
 * Wraps a clickable UI widget with a tap sound, optional particle click and enabled effects, press
 * tinting, grey-out when disabled, and a badge object. OnClick and OnPress are receiver methods
 * called by the UI event system. Clicks are ignored while a shared static busy flag or LockButtons
 * is set. When a click effect exists, Clicked is delayed by m_clickDelay so the effect can play.
 * Init records the label and sprite colors that press, highlight and reset return to.
 * EnableInteraction caches the child widgets the first time it disables the button, so their
 * colors can be restored later.
 */
using UnityEngine;

[AddComponentMenu("Apoc/UI/Basic Button")]
public class UIBasicButton : MonoBehaviour
{
    public UILabel label;
	public UILabel label2;
    public UISprite backgroundSprite;
    public GameObject clickEffect;
    public GameObject enabledEffect;
    /// <summary>
    /// Tracks whether the enabled effect should run. EnableInteraction plays or stops that effect
    /// only while this is true.
    /// </summary>
    public bool m_showEnabledEffect = false;
    public GameObject badgeParent;

    public bool tintSpriteOnPress = false;
    public Color clickTextColor = Color.white;
    public Color spritePressTintColor = Color.magenta;

    /// <summary>
    /// This gate is checked only by OnClick; OnPress and Highlight ignore it.
    /// </summary>
    private bool _enabled = true;

    /// <summary>
    /// This is the delay passed to waitSomeTimeThenCallback before Clicked fires. It matters only
    /// when a click effect exists.
    /// </summary>
    [SerializeField]
    private float m_clickDelay = 0.25f;
    public string tapSound = "UI_ButtonClick";

    private ParticleSystem effectInstance = null;
    private ParticleSystem effectEnabledInstance = null;
    private bool displayEnabled = true;

    private Color originalLabelColor = Color.white;
    private Color originalSpriteColor = Color.white;

    /// <summary>
    /// Because this flag is static, one button's pending delayed click blocks clicks, press tints
    /// and highlights on every UIBasicButton until its callback clears the flag.
    /// </summary>
    private static bool ms_busy = false;
    /// <summary>
    /// A global lock checked by OnClick, OnPress and Highlight.
    /// </summary>
    public static bool LockButtons = false;

    public System.Action<UIBasicButton> Clicked;

    void OnEnable()
    {
        // Init runs once, on the first enable, using the label's current text; a label set to "Go"
        // becomes "GO". Later enables only clear the click effect and hide the badge.
        if (!initialized)
        {
            initialized = true;
            Init(label != null ? label.text : "Not Set");
        }

        // hide or show the click effect
        if (effectInstance != null)
        {
            // Clears particles left over from a click that played before the button was disabled.
            effectInstance.Clear();
        }

        EnableBadge(false);
    }

    void OnDestroy()
    {
        if (effectEnabledInstance != null)
        {
            Destroy(effectEnabledInstance.gameObject);
        }
    }

    /// <summary>
    /// Colors are re-captured on every call, so calling this again while the button is pressed,
    /// tinted or greyed stores those colors as the originals. Effects are instantiated only once.
    /// </summary>
    public void Init(string text, bool startDisplayEnabled = true, bool startInteractionEnabled = true)
    {
        if (label)
        {
            originalLabelColor = label.color;
        }

        if (backgroundSprite == null)
        {
            // Falls back to the first UISprite on this object or its children.
            backgroundSprite = GetComponentInChildren<UISprite>();
        }

        if (backgroundSprite)
        {
            originalSpriteColor = backgroundSprite.color;
        }

        EnableDisplay(startDisplayEnabled);
        EnableInteraction(startInteractionEnabled);

        if (label != null)
        {
            label.text = text.ToUpper();
        }

        if (clickEffect != null)
        {
            if (effectInstance == null)
            {
                var newClick = Instantiate(clickEffect) as GameObject;
                effectInstance = newClick.GetComponent<ParticleSystem>();

                // A prefab with no ParticleSystem is destroyed, which leaves effectInstance null,
                // so clicks fire Clicked immediately.
                if (effectInstance == null)
                {
                    Destroy(newClick);
                }
            }

            // twiddle the parents
            if (effectInstance != null)
            {
                // Parenting the effect and zeroing its local transform centers it on the button.
                // Turning off playOnAwake and loop makes it play once per accepted click.
                effectInstance.transform.parent = transform;

                effectInstance.transform.localPosition = Vector3.zero;
                effectInstance.transform.localRotation = Quaternion.identity;
                effectInstance.transform.localScale = Vector3.one;

                effectInstance.playOnAwake = false;
                effectInstance.loop = false;
            }
        }

        if (enabledEffect != null)
        {
            if (effectEnabledInstance == null)
            {
                var newEnabledEffect = Instantiate(enabledEffect) as GameObject;
                effectEnabledInstance = newEnabledEffect.GetComponent<ParticleSystem>();

                if (effectEnabledInstance == null)
                {
                    Destroy(newEnabledEffect);
                }
            }

            // twiddle the parents
            if (effectEnabledInstance != null)
            {
                effectEnabledInstance.transform.parent = transform;

                effectEnabledInstance.transform.localPosition = Vector3.zero;
                effectEnabledInstance.transform.localRotation = Quaternion.identity;
                effectEnabledInstance.transform.localScale = Vector3.one;

                // loop is left as the prefab sets it.
                effectEnabledInstance.playOnAwake = false;
            }
        }
    }

    public void Show(bool show)
    {
        // A button whose display is disabled stays hidden even when Show(true) is called.
        gameObject.SetActive(show && displayEnabled);
    }

    void ShowEnabledEffect(bool show)
    {
        if (m_showEnabledEffect != show)
        {
            m_showEnabledEffect = show;

            if (effectEnabledInstance.isPlaying != show)
            {
                if (show)
                {
                    if (effectEnabledInstance != null)
                    {
                        effectEnabledInstance.Play();
                    }
                }
                else
                {
                    if (effectEnabledInstance != null)
                    {
                        effectEnabledInstance.Stop();
                    }
                }
            }
        }
    }

    void OnClick ()
    {
        // The tap sound and effect play only for clicks that pass this gate.
        if (ms_busy || UIBasicButton.LockButtons || !_enabled) return;

        if (!string.IsNullOrEmpty(tapSound))
        {
            AudioController.Play(tapSound);
        }

        if (effectInstance != null)
        {
            // Simulate restarts the system by default, so each tap replays the effect from the
            // start before Play.
            effectInstance.Simulate(0.005f, true);
            effectInstance.Play();

            ms_busy = true;
            SimpleWaitAFrameThenCallback.instance.waitSomeTimeThenCallback(() =>
            {
                if (Clicked != null) Clicked(this);
                ms_busy = false;
            }, m_clickDelay);
        }
        else if (Clicked != null)
        {
            Clicked(this);
        }

        // Every accepted click hides the badge, even when Clicked fires later.
        EnableBadge(false);
    }

    void OnPress(bool pressed)
    {
        if (ms_busy || UIBasicButton.LockButtons) return;

        // The label colors change whether or not tintSpriteOnPress is set. label2 returns to the
        // first label's original color, because only that color is recorded.
        if (backgroundSprite && tintSpriteOnPress)
        {
            backgroundSprite.color = pressed ? spritePressTintColor : originalSpriteColor;
        }

        if (label)
        {
            label.color = pressed ? clickTextColor : originalLabelColor;
        }
        if (label2)
        {
            label2.color = (pressed) ? clickTextColor : originalLabelColor;
        }
    }

    public void Highlight(bool highlight = true)
    {
        if (ms_busy || LockButtons) return;
        
        if (backgroundSprite)
        {
            // true restores the original colors and false greys them out; nothing is brightened.
            backgroundSprite.color = highlight ? originalSpriteColor : Color.grey;
        }

        if (label)
        {
            label.color = highlight ? originalLabelColor : Color.grey;
        }
		if (label2)
		{
			label2.color = highlight ? originalLabelColor : Color.grey;
		}
    }

    public void Tint(Color tintColor)
    {
        if (backgroundSprite)
        {
            backgroundSprite.color = tintColor;
        }

        if (label)
        {
            label.color = tintColor;
        }
        if (label2) 
		{
			label2.color = tintColor;
		}
    }

    public void ResetColors()
    {
        if (backgroundSprite)
        {
            backgroundSprite.color = originalSpriteColor;
        }

        if (label)
        {
            label.color = originalLabelColor;
        }

        if (label2)
        {
            label2.color = originalLabelColor;
        }
    }

    public bool InteractionEnabled()
    {
        // Reports the _enabled flag set by EnableInteraction together with the collider state.
        return _enabled && collider.enabled;
    }

    bool initialized = false;
    UIWidget[] cachedWidgets = null;
    /// <summary>
    /// Becomes true on the first disable and stays true. From then on, every EnableInteraction call
    /// rewrites the cached widget colors.
    /// </summary>
    bool wasDisabledOnce = false;

    public void EnableInteraction(bool enableInteraction = true)
    {
        if (m_showEnabledEffect)
        {
            if (enableInteraction)
            {
                if (effectEnabledInstance != null)
                {
                    effectEnabledInstance.Play();
                }
            }
            else
            {
                if (effectEnabledInstance != null)
                {
                    effectEnabledInstance.Stop();
                }
            }
        }

        // Widgets are gathered only on a disable, and the first disable comes before the loops
        // below ever run, so cachedWidgets is set whenever they execute. Widgets added later are
        // not included.
        if (!enableInteraction && cachedWidgets == null)
        {
            cachedWidgets = gameObject.GetComponentsInChildren<UIWidget>();
        }

        // The first time this is disabled we need to get the original values
        if (wasDisabledOnce || !enableInteraction)
        {
            if (!wasDisabledOnce)
            {
                wasDisabledOnce = true;

                // the widgets have been remembered, but are set to the disable color, so reset this
                ResetColors();

                for (int i = 0; i < cachedWidgets.Length; i++)
                {
                    UIWidget widget = cachedWidgets[i];
                    widget.origColor = widget.color;
                }
            }

            for (int i = 0; i < cachedWidgets.Length; i++)
            {
                UIWidget widget = cachedWidgets[i];

                if (enableInteraction)
                {
                    widget.color = widget.origColor;
                }
                else
                {
                    widget.color = Color.grey;
                }
            }
        }

        if (!enableInteraction)
        {
            EnableBadge(false);
        }

        // Example: Init(text, true, false) greys every child widget, hides the badge and makes
        // OnClick return early.
        _enabled = enableInteraction;
    }

    public void EnableDisplay(bool enableDisplay = true)
    {
        // Only Show reads this value, so changing it doesn't hide a button that is already active.
        displayEnabled = enableDisplay;
    }

    public void EnableBadge(bool enableBadge)
    {
        if (badgeParent != null)
        {
            badgeParent.SetActive( enableBadge );
        }
    }
}
