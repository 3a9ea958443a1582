/*
 * Sets the sprite texture on its own material copy, which is destroyed with the object.
 */
using UnityEngine;

public class CharacterSprite : MonoBehaviour {
  Material mat;
  
  public void SetTexture(Texture2D tex) {
    if (mat == null) {
      mat = renderer.material;
    }
    
    mat.mainTexture = tex;
  }
  
  void OnDestroy() {
    Destroy(mat);
  }
}
