// Stands in for Unity's engine: LayerMask, over the project's layer table (built-in layers, then the game's own).
namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] s_names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", null, null, null,
            "Terrain", "Grid", "Buildings", "Units", "ngui 2D" };
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        public static int NameToLayer(string name) => System.Array.IndexOf(s_names, name);
    }
}
