// Stand-in for the engine's drawing and sound: nothing is drawn or heard; each part keeps the
// values that are set on it.
using System;

namespace UnityEngine
{
    public class Light : Behaviour
    {
        public float intensity = 1;
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;

        public void Play()
        {
        }

        public void PlayOneShot(AudioClip clip)
        {
        }
    }

    public static class AudioListener
    {
        public static float volume = 1;
    }

    public static class RenderSettings
    {
        public static bool fog;
        public static Color fogColor;
        public static float fogDensity;
    }

    public class Material : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class Canvas : Behaviour
    {
        public float scaleFactor = 1;
    }

    public class Renderer : Behaviour
    {
        public Material[] materials = new Material[0];
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];

        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, value);
        }

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
    }

    public struct Keyframe
    {
        public float time, value;

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    /// <summary>Straight lines between the keys, held flat outside them.</summary>
    public class AnimationCurve
    {
        private readonly Keyframe[] _keys;

        public AnimationCurve(params Keyframe[] keys) { _keys = keys; }

        /// <summary>
        /// With no keys this throws IndexOutOfRangeException, whereas Unity's curve evaluates to 0.
        /// </summary>
        public float Evaluate(float time)
        {
            int i = Array.FindIndex(_keys, k => k.time > time);
            if (i <= 0)
            {
                return i == 0 ? _keys[0].value : _keys[_keys.Length - 1].value;
            }
            Keyframe prev = _keys[i - 1], next = _keys[i];
            return Mathf.Lerp(prev.value, next.value, (time - prev.time) / (next.time - prev.time));
        }
    }
}
