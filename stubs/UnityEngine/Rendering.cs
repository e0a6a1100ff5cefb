// Stand-in for Unity's rendering, particle, animation and audio types: they hold their values and draw
// nothing; Camera does the screen/world conversions.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Screen coordinates are pixels with the origin at the bottom left; z is the distance along the view.
    public class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;
        public RenderTexture targetTexture;

        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
        public float aspect { get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; } }

        // Half the view's height at distance z.
        float HalfHeight(float z)
        {
            return orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float h = HalfHeight(position.z), w = h * aspect;
            float x = (position.x / pixelWidth * 2f - 1f) * w;
            float y = (position.y / pixelHeight * 2f - 1f) * h;
            Transform t = transform;
            Quaternion rot = t.rotation;
            return t.position + rot * new Vector3(x, y, position.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            return ScreenToWorldPoint(new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 v = Quaternion.Inverse(t.rotation) * (position - t.position);
            float h = HalfHeight(v.z), w = h * aspect;
            if (h == 0f) return new Vector3(0f, 0f, v.z);
            return new Vector3((v.x / w + 1f) * 0.5f * pixelWidth, (v.y / h + 1f) * 0.5f * pixelHeight, v.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            if (orthographic)
                return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane)), transform.forward);
            Vector3 origin = transform.position;
            return new Ray(origin, ScreenToWorldPoint(new Vector3(position.x, position.y, 1f)) - origin);
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        [NonSerialized] Material m_material;

        // The renderer's own material, made on first use.
        public Material material
        {
            get { return m_material ?? (m_material = new Material((Shader)null)); }
            set { m_material = value; }
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public class Texture2D : Texture
    {
        Texture2D() { }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        // Takes the image's size from a PNG header; the pixels are not kept.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            if (data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            }
            return true;
        }

        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }

        // The stand-in has no pixels: the encoders give no bytes.
        public byte[] EncodeToPNG() { return new byte[0]; }
        public byte[] EncodeToJPG() { return new byte[0]; }
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            return new RenderTexture(width, height, depthBuffer);
        }

        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        public Shader shader;
        public Texture mainTexture;

        Material() { }
        public Material(Shader shader) { this.shader = shader; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; }
        public int[] triangles { get; set; }
        public Vector2[] uv { get; set; }
        public Vector2[] uv2 { get; set; }
    }

    public class AudioClip : Object
    {
    }

    // A particle system plays (from creation, or from Play) for `duration` seconds unless it loops.
    public class ParticleSystem : Component
    {
        public float startSize = 1f;
        public float startSpeed = 5f;
        public float duration = 1f;
        public bool loop;
        [NonSerialized] bool m_playing = true;
        [NonSerialized] float m_playStart = Time.time;
        bool m_emission = true;

        public bool isStopped { get { return !m_playing || (!loop && Time.time - m_playStart >= duration); } }
        public bool isPlaying { get { return !isStopped; } }

        public void Play() { Play(true); }

        public void Play(bool withChildren)
        {
            foreach (var ps in Family(withChildren))
            {
                ps.m_playing = true;
                ps.m_playStart = Time.time;
            }
        }

        public void Stop() { Stop(true); }

        public void Stop(bool withChildren)
        {
            foreach (var ps in Family(withChildren))
                ps.m_playing = false;
        }

        IEnumerable<ParticleSystem> Family(bool withChildren)
        {
            return withChildren ? gameObject.GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        public EmissionModule emission { get { return new EmissionModule(this); } }

        public struct EmissionModule
        {
            readonly ParticleSystem m_system;

            internal EmissionModule(ParticleSystem system) { m_system = system; }

            public bool enabled
            {
                get { return m_system.m_emission; }
                set { m_system.m_emission = value; }
            }
        }
    }

    // Clips are not kept: a clip "plays" for its state's length (0 unless set), then counts as stopped.
    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> m_states = new Dictionary<string, AnimationState>();
        string m_current = "";
        [NonSerialized] bool m_playing;
        [NonSerialized] float m_playStart;

        public AnimationState this[string name]
        {
            get
            {
                AnimationState state;
                if (!m_states.TryGetValue(name, out state))
                    m_states[name] = state = new AnimationState();
                return state;
            }
        }

        public bool isPlaying { get { return IsPlaying(m_current); } }

        public bool Play() { return Play(m_current); }

        public bool Play(string animation)
        {
            m_current = animation;
            m_playing = true;
            m_playStart = Time.time;
            this[animation].time = 0f;
            return true;
        }

        public bool IsPlaying(string name)
        {
            if (!m_playing || name != m_current) return false;
            AnimationState state = this[name];
            return (Time.time - m_playStart) * state.speed + state.time < state.length;
        }

        public void Stop() { m_playing = false; }
        public void Rewind() { this[m_current].time = 0f; m_playStart = Time.time; }
        public void Sample() { }
    }

    public class AnimationState
    {
        public float time;
        public float speed = 1f;
        public float length;
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    // Cubic Hermite segments between keys; clamped before the first and after the last key.
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            Keyframe last = keys[keys.Length - 1];
            if (time >= last.time) return last.value;
            int i = 1;
            while (keys[i].time < time) i++;
            Keyframe a = keys[i - 1], b = keys[i];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent
                + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
        }
    }
}
