// Stands in for Unity's engine: Animation, AnimationState, AnimationClip and AnimationCurve. Nothing is animated;
// the component keeps its clips and which of them play.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class AnimationState
    {
        public AnimationClip clip { get; internal set; }
        public bool enabled { get; set; }
        public float speed { get; set; } = 1f;
        public float time { get; set; }
        public float weight { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length => clip != null ? clip.length : 0f;
    }

    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> m_states = new Dictionary<string, AnimationState>();
        public AnimationClip clip { get; set; }
        public AnimationState this[string name] => m_states.TryGetValue(name, out AnimationState s) ? s : null;
        public void AddClip(AnimationClip clip, string newName)
        {
            m_states[newName] = new AnimationState { clip = clip };
        }
        public bool Play() => clip != null && Play(clip.name);
        public bool Play(string name) => Play(name, PlayMode.StopSameLayer);
        public bool Play(string name, PlayMode mode)
        {
            AnimationState s = this[name];
            if (s == null) return false;
            Stop();
            s.enabled = true; s.weight = 1f;
            return true;
        }
        /// <summary>
        /// The switch here happens at once through Play, which stops every other state, whereas
        /// Unity fades the named state in over fadeLength seconds.
        /// </summary>
        public void CrossFade(string name, float fadeLength) { Play(name); }
        /// <summary>
        /// The weight is set at once here, and the state is enabled only for a positive weight,
        /// whereas Unity moves the weight toward targetWeight over fadeLength seconds.
        /// </summary>
        public void Blend(string name, float targetWeight, float fadeLength)
        {
            AnimationState s = this[name];
            if (s != null) { s.weight = targetWeight; s.enabled = targetWeight > 0f; }
        }
        public void Stop() { foreach (AnimationState s in m_states.Values) { s.enabled = false; s.time = 0f; } }
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) : this(time, value, 0, 0) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve() : this(new Keyframe[0]) { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public float Evaluate(float t)
        {
            if (keys == null || keys.Length == 0) return 0f;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe a = keys[i - 1], b = keys[i];
                if (t > b.time) continue;
                float dt = b.time - a.time, s = dt > 0 ? (t - a.time) / dt : 0f, s2 = s * s, s3 = s2 * s;
                return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent
                     + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
            }
            return keys[keys.Length - 1].value;
        }
    }
}
