/*
 * A configurable modal dialog: DialogBoxConfig carries text, button and image settings, and
 * DialogBox.Init applies them. Init then runs onReadyCallback, where callers attach Button1Clicked
 * and Button2Clicked, and registers the back button. Button clicks are forwarded to those
 * delegates, and Close hides the box, drops both delegates and raises Closed. Repeated Init calls
 * reuse the box, replacing the image and retargeting the mission listener on button 1.
 */
using UnityEngine;

[System.Serializable]
[AddComponentMenu("Apoc/UI/DialogBox")]
public class DialogBoxConfig {
  public string titleText = "Title";
  public string bodyText = "Body Text";
  public string altText = "Alt Text";
  public bool altTextEnabled;
  [System.ComponentModel.DefaultValueAttribute(true)]
  public bool button1Enabled = true;
  public string button1Text = "Button 1";
  [System.ComponentModel.DefaultValueAttribute(true)]
  public bool button2Enabled = true;
  public string button2Text = "Button 2";
  public ItemDisplayProperties display;
  /// <summary>
  /// Called during Init after the texts and buttons are set; this is where click delegates are
  /// attached.
  /// </summary>
  public System.Action<DialogBox> onReadyCallback;
  /// <summary>
  /// The mission event that button 1's listener waits for.
  /// </summary>
  public FlurryEvent.ButtonEvent button1Event;
}

public class DialogBox : MonoBehaviour {

  public UILabel titleLabel;
  public UILabel textLabel;
  public UILabel textWithImageLabel;
  public UILabel textCaptionLabel;
  public UIBasicButton button1;
  public UIBasicButton button2;
  public GameObject imageAnchor;
  public UIInput userInput;
  
  private GameObject image;

  public System.Action<DialogBox> Button1Clicked;
  public System.Action<DialogBox> Button2Clicked;
  public System.Action<DialogBox> Closed;
  private MissionListenerWidget missionListener;
  DialogBoxConfig configuration;
  /// <summary>
  /// Button click bindings are made only once per box.
  /// </summary>
  bool handlersSetUp;

  public DialogBoxConfig Configuration { get { return configuration; } }

  public void Init(DialogBoxConfig config) {
    configuration = config;
    SetTitleText(config.titleText);
    SetBodyText(config.bodyText);
    SetCaption(config.altTextEnabled, config.altText);

    if (button1) {
      button1.Init(config.button1Text, config.button1Enabled, config.button1Enabled);
    }
    if (button2) {
      button2.Init(config.button2Text, config.button2Enabled, config.button2Enabled);
    }

    if (config.onReadyCallback != null) {
      config.onReadyCallback(this);
    }

    // The listener and effects are added to button1 only once per box. With no button1 there is
    // no listener to call.
    if (missionListener == null && button1 != null) {
      missionListener = button1.gameObject.AddComponent<MissionListenerWidget>();
      missionListener.enableOnListen = new GameObject[] { button1.gameObject };
      button1.gameObject.AddComponent<EffectsWidget>();
    }
    if (missionListener != null) {
      missionListener.ListenForEvent(config.button1Event);
    }

    SetImage(config.display);

    SetUpHandlers();
  }

  void SetUpHandlers() {
    // The back action is pushed on every Init, and OnDisable pops it when the box is deactivated.
    InputManager.Instance.PushBackButtonAction(OnBackButton);
    if (handlersSetUp) {
      return;
    }

    handlersSetUp = true;
        
    if (button1) {
      button1.Clicked = OnButton1Clicked;
    }
    if (button2) {
      button2.Clicked = OnButton2Clicked;
    }
  }

  public void Show(bool show) {
    gameObject.SetActive(show);

    if (button1) {
      // With a configuration, button visibility follows its enabled flags rather than the show
      // argument.
      button1.Show(configuration != null ? configuration.button1Enabled : show);
    }
    if (button2) {
      button2.Show(configuration != null ? configuration.button2Enabled : show);
    }

    if (show) {
      // When an image is loaded, body text shows in the label laid out beside it; otherwise it
      // shows in the plain label.
      bool hasImage = image != null;
      if (textLabel != null) {
        textLabel.gameObject.SetActive(!hasImage);
      }
      if (textWithImageLabel != null) {
        textWithImageLabel.gameObject.SetActive(hasImage);
      }
    }
  }

  void OnButton1Clicked(UIBasicButton button) {
    if (Button1Clicked != null) {
      Button1Clicked(this);
    }
  }

  void OnButton2Clicked(UIBasicButton button) {
    if (Button2Clicked != null) {
      Button2Clicked(this);
    }
  }

  void OnBackButton() {
    // Back acts as button 2 when that has a handler; otherwise it just closes the box.
    if (Button2Clicked != null) {
      Button2Clicked(this);
    } else {
      Close();
    }
  }

  void OnDisable()
  {
    InputManager.Instance.PopBackButtonAction(OnBackButton);
    return;
  }

  public void Close() {
    Show(false);
    // Delegates are dropped before Closed fires, so a later Init starts with no click handlers
    // left from this use.
    Button1Clicked = null;
    Button2Clicked = null;
    if (Closed != null) {
      Closed(this);
    }
  }

  void SetTitleText(string text) {
    if (titleLabel != null) {
      titleLabel.text = text.ToUpper();
    }
  }

  void SetBodyText(string text) {
    if (textLabel != null) {
      textLabel.text = text;
    }
    if (textWithImageLabel != null) {
      textWithImageLabel.text = text;
    }
  }

  void SetCaption(bool enabled, string text) {
    if (textCaptionLabel != null) {
      textCaptionLabel.gameObject.SetActive(enabled);
      textCaptionLabel.text = text;
    }
  }

  void SetImage(ItemDisplayProperties display) {
    // Any previous image is removed before the new one is loaded.
    if (image != null) {
      DestroyImmediate(image);
      
      image = null;
    }
    
    if (display != null) {
      image = Util.LoadArt(display, imageAnchor);
      // The loaded art and all its children are moved onto the ngui 2D layer.
      Util.SetLayerRecursively(image, LayerMask.NameToLayer("ngui 2D"));
    }
  }
}
