/*
 * Holds a spawn zone's validity state plus the radius, width and colour settings for a buffer ring
 * and a spawn ring. State starts as Valid and changes only through SetState, which other code
 * calls. Start destroys both assigned line-renderer objects, so both fields must be set or Start
 * throws, and SetVisibility has an empty body.
 */
using UnityEngine;

public class SpawnZone : MonoBehaviour
{
    public float bufferRadius = 10.0f;
    public float bufferBorderWidth = 0.3f;
    public Color bufferValidColor = Color.blue;
    public Color bufferInvalidColor = Color.red;

    public float spawnRadius = 6.0f;
    public float spawnBorderWidth = 0.3f;
    public Color spawnValidColor = Color.green;
    public Color spawnInvalidColor = Color.red;


    public enum SpawnState
    {
        Valid,
        TooCloseToFog,
        TooCloseToBuilding,
        TooCloseToDecoration
    }
    /// <summary>
    /// Read only through the State property.
    /// </summary>
    private SpawnState myState = SpawnState.Valid;
    public SpawnState State
    {
        get { return myState; }
    }

    public LineRenderer bufferLineRenderer;
    public LineRenderer spawnLineRenderer;
    private void Start()
    {
        Destroy(bufferLineRenderer.gameObject);
        Destroy(spawnLineRenderer.gameObject);
    }

    public void SetVisibility(bool visible)
    {

    }

    public void SetState(SpawnState state)
    {
        myState = state;
    }
}
