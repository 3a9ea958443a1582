/*
 * A debug overlay shown at start only in debug builds and toggled by a two-finger long press,
 * showing frames per second and a version label.
 */
using UnityEngine;

public class DebugUIController : GUIController {

  public UILabel fpsLabel;
  public UILabel debugLogLabel;
  public GameObject facebookButton;

  float m_frames;
  float m_lastUpdateTime;
  bool showDebug;

  void FingerGestures_OnTwoFingerLongPress(Vector2 fingerPos) {
    showDebug = !showDebug;
    gameObject.SetActive(showDebug);
  }

  void Awake() {
    UIEventListener.Get(facebookButton).onClick += ConnectToFacebook;
  }

  void Start() {
    gameObject.SetActive(Debug.isDebugBuild);

    debugLogLabel.text = DevelopmentSettings.getConfigurationSetting(DevelopmentSettingTypes.BUNDLE_VERSION);
    if(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer) {
      // On the macOS editor or player, the label switches to the player ID on each player update,
      // once the model and the player are initialized.
      Model.OnModelInitialized += () => {
        Model.model.OnPlayerInitialized += () => {
          Model.model.currentPlayer.OnPlayerUpdated += () => {
            if(debugLogLabel) {
              debugLogLabel.text = Model.model.currentPlayer.playerID.ToString();
            }
          };
        };
      };
    }
  }

  void Update() {
    m_frames++;

    // Frames are counted until at least a second has passed, so 58 frames over 1.02 seconds shows
    // 58fps.
    if ((Time.time - m_lastUpdateTime) >= 1) {
      fpsLabel.text = m_frames + "fps";
      m_frames = 0;
      m_lastUpdateTime = Time.time;
    }
  }

  public void DebugLog(string text) {
  }

  void ConnectToFacebook(GameObject button) {
  }
}
