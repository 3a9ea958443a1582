// Stands in for NGUI 2.x input controls (the game's modified copy): UISlider, UICheckbox, UIInput and UIImageButton.
// A changed slider value or checkbox state is sent to the event receiver's scripts, as NGUI does.
using UnityEngine;

public class UISlider : MonoBehaviour
{
	public Transform thumb;
	public GameObject eventReceiver;
	public string functionName = "OnSliderChange";
	public int numberOfSteps;
	public string clickSoundName;
	public bool ignoreUserInput;
	public bool invertFill;
	[SerializeField] float mValue = 1f;
	[SerializeField] float mLimit = 1f;

	public float sliderValue { get { return mValue; } set { Set(value); } }

	public float limit { get { return mLimit; } set { mLimit = value; if (mValue > mLimit) Set(mValue); } }

	public void InvertFill(bool invert) { invertFill = invert; }

	void Set(float value)
	{
		float v = Mathf.Min(Mathf.Clamp01(value), mLimit);
		if (numberOfSteps > 1)
		{
			float steps = numberOfSteps - 1;
			v = Mathf.Round(v * steps) / steps;
			if (v > mLimit) v = Mathf.Floor(mLimit * steps) / steps;
		}
		if (v == mValue) return;
		mValue = v;
		if (!string.IsNullOrEmpty(functionName))
			UICamera.Notify(eventReceiver != null ? eventReceiver : gameObject, functionName, v);
	}
}

public class UICheckbox : MonoBehaviour
{
	public GameObject eventReceiver;
	public string functionName = "OnActivate";
	[SerializeField] bool mChecked = true;

	public bool isChecked
	{
		get { return mChecked; }
		set
		{
			if (mChecked == value) return;
			mChecked = value;
			if (!string.IsNullOrEmpty(functionName))
				UICamera.Notify(eventReceiver != null ? eventReceiver : gameObject, functionName, value);
		}
	}

	void OnClick()
	{
		if (enabled) isChecked = !isChecked;
	}
}

/// <summary>
/// Only the text is kept here; no keyboard input ever reaches this stub, unlike NGUI's UIInput,
/// which types into it.
/// </summary>
public class UIInput : MonoBehaviour
{
	[SerializeField] string mText = "";

	public string text { get { return mText; } set { mText = value ?? ""; } }
}

/// <summary>
/// This stub changes no sprite, whereas NGUI's UIImageButton sets its target to pressedSprite while
/// pressed and back to normalSprite on release.
/// </summary>
public class UIImageButton : MonoBehaviour
{
	public UISprite target;
	public string normalSprite;
	public string pressedSprite;
}
