using UnityEngine;

// Put this script on a GameObject called "_bootLoader".

public class BootstrapLoader : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
    }

    /// <summary>
    /// Looks the object up by name each call, so it only works if the loader object is named
    /// exactly "_bootLoader".
    /// </summary>
    public void clearSelf()
    {
        GameObject go = GameObject.Find("_bootLoader");
        Destroy(go);
    }
}
