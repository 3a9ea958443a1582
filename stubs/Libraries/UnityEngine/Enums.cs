// Stands in for Unity's engine: the small value types and enums the scripts name.
namespace UnityEngine
{
    /// <summary>
    /// Only the enum members and struct fields the scripts name; Unity's own types hold many more.
    /// </summary>
    public enum KeyCode { None = 0, Escape = 27, R = 114, F9 = 290, F10 = 291, F11 = 292, F12 = 293 }
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1 }
    public enum TransparencySortMode { Default, Perspective, Orthographic }
    public enum ObstacleAvoidanceType { NoObstacleAvoidance, LowQualityObstacleAvoidance, MedQualityObstacleAvoidance, GoodQualityObstacleAvoidance, HighQualityObstacleAvoidance }

    public struct Touch
    {
        public Vector2 position;
    }

    public struct BoneWeight
    {
        public int boneIndex0;
        public float weight0;
    }

    public struct RenderBuffer { }
}
