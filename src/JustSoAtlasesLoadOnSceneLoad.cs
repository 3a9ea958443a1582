/*
 * A behaviour-less component whose only role is to hold three texture references in a scene.
 */
using UnityEngine;

public class JustSoAtlasesLoadOnSceneLoad : MonoBehaviour {

    // These just need to get associated with an asset so that the asset get's exported, and triggers the atlas generator
    public Texture2D initialArt;
    public Texture2D gui;
	public Texture2D guiOpaque;
}
