/*
 * A scene-wide holder, registered in Awake, that shows at most one character portrait, loaded by
 * name from the character property definitions in Resources. Showing another portrait destroys the
 * previous one, and a null or unknown name leaves none shown.
 */
using UnityEngine;

public class CharacterDisplay : MonoBehaviour {
  public GameObject m_characterTemplate;

  public Vector3 m_offset;

  private static CharacterDisplay ms_instance;

  public static CharacterDisplay Instance {
    get { return ms_instance; }
  }

  CharacterSprite m_character;
  
  public CharacterSprite ShowCharacter(string name) {
    if (m_character != null) {
      Destroy(m_character.gameObject);
    }
    
    m_character = null;
    
    if (name == null) {
      return null;
    }
    
    string path = "Definitions/CharacterProperties/" + name;
    CharacterStaticProperties properties = Resources.Load(path) as CharacterStaticProperties;
    
    if (properties == null) {
      return null;
    }
    
    Vector3 offset = m_offset;
    // The horizontal offset grows with the screen aspect: at 16:9 the factor is about 2.78, so an
    // x of 1 becomes about 2.78.
    offset.x *= 1 + 1 * (float)Screen.width / (float)Screen.height;
    
    GameObject character = Instantiate(m_characterTemplate) as GameObject;
    character.transform.parent = transform;
    character.transform.localPosition = offset;
    character.transform.localRotation = Quaternion.identity;
    character.transform.localScale = Vector3.one;
    
    m_character = character.GetComponent<CharacterSprite>();
    m_character.SetTexture(properties.baseImage);
    
    return m_character;
  }

  void Awake() {
    ms_instance = this;
  }
}
