/*
 * Holds a nav sphere reference and a static flag that SetDirty raises.
 */
using UnityEngine;

public class BuildingTools : MonoBehaviour {

    public Transform navSphere;

    static bool ms_dirty = true;
    public static void SetDirty()
    {
        ms_dirty = true;
    }
}
