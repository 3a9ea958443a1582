// Stands in for Unity's engine: UnityEngine.Random, deterministic from its seed.
namespace UnityEngine
{
    public static class Random
    {
        static int s_seed;
        /// <summary>
        /// The generator starts from seed 0 on every run, whereas Unity seeds its generator
        /// differently at each start, so the same sequence repeats here unless seed is set.
        /// </summary>
        static System.Random s_rng = new System.Random(0);
        public static int seed { get { return s_seed; } set { s_seed = value; s_rng = new System.Random(value); } }
        public static float value => (float)s_rng.NextDouble();
        public static float Range(float min, float max) => min + (max - min) * value;
        public static int Range(int min, int max) => min + (int)(s_rng.NextDouble() * (max - min));
        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(1f - z * z);
                return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z);
            }
        }
        public static Vector3 insideUnitSphere => onUnitSphere * Mathf.Pow(value, 1f / 3f);
        public static Vector2 insideUnitCircle
        {
            get { float a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(value); return new Vector2(r * Mathf.Cos(a), r * Mathf.Sin(a)); }
        }
    }
}
