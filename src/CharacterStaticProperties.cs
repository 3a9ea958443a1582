/*
 * Per-character asset: base texture, talking sound name, and a scale defaulting to one.
 */
using UnityEngine;

public class CharacterStaticProperties : ScriptableObject
{
	public Texture2D baseImage;
	public string talkingSound;
	public Vector2 scale = Vector2.one;
}
