/*
 * Asset holding terrain and decoration generation settings and the colors used for each base
 * owner.
 */
using UnityEngine;

public class BaseDefinition : ScriptableObject {
	public TileTerrain.GenerationParameters TerrainGeneration;
	public Player.DecorationGeneration Decorations;
	public Color playerBaseColor;
	public Color friendBaseColor;
	public Color enemyBaseColor;
	public Color NonPlayerBaseColor;
}
