// Stand-in for Unity's rendering, animation, particles, audio, light and camera: state only, nothing is drawn or played.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object { }

    public class Texture2D : Texture
    {
        readonly Color32[] m_Pixels;
        public Texture2D(int width, int height) { m_Pixels = new Color32[width * height]; }
        public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();
    }

    public class Sprite : Object
    {
        // A sprite is always cut from a texture.
        public Texture2D texture = new Texture2D(1, 1);
        public Rect rect;
    }

    public class Material : Object
    {
        public Texture mainTexture;
        Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
            m_Floats = new Dictionary<string, float>(source.m_Floats);
            m_Colors = new Dictionary<string, Color>(source.m_Colors);
        }
        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public void SetColor(string name, Color value) => m_Colors[name] = value;
        public Color GetColor(string name) => m_Colors.TryGetValue(name, out Color v) ? v : default;
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out float v) ? v : 0f;
    }

    public sealed class MaterialPropertyBlock
    {
        internal Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        internal Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public void SetColor(string name, Color value) => m_Colors[name] = value;
        public void Clear() { m_Floats.Clear(); m_Colors.Clear(); }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; } = DefaultSkybox();
        static Material DefaultSkybox()
        {
            var m = new Material { name = "Default-Skybox" };
            m.SetColor("_Tint", new Color(0.5f, 0.5f, 0.5f, 0.5f));
            return m;
        }
        internal static void Reset() => skybox = DefaultSkybox();
    }

    [Serializable]
    public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color col, float time) { color = col; this.time = time; } }
    [Serializable]
    public struct GradientAlphaKey { public float alpha; public float time; public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; } }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
        public Color Evaluate(float time)
        {
            Color c = Lerp(colorKeys, time, k => k.time, k => k.color, (a, b, t) => Color.Lerp(a, b, t));
            c.a = Lerp(alphaKeys, time, k => k.time, k => k.alpha, (a, b, t) => a + (b - a) * t);
            return c;
        }
        static V Lerp<K, V>(K[] keys, float time, Func<K, float> at, Func<K, V> val, Func<V, V, float, V> lerp)
        {
            if (keys.Length == 0) return default;
            if (time <= at(keys[0])) return val(keys[0]);
            for (int i = 1; i < keys.Length; i++)
                if (time <= at(keys[i]))
                    return lerp(val(keys[i - 1]), val(keys[i]), (time - at(keys[i - 1])) / (at(keys[i]) - at(keys[i - 1])));
            return val(keys[keys.Length - 1]);
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;
        Material m_Material;
        [NonSerialized] bool m_Instanced;
        [NonSerialized] MaterialPropertyBlock m_Block;
        // Like Unity: the first read makes this renderer's own copy of the shared material.
        public Material material
        {
            get
            {
                if (!m_Instanced) { m_Material = m_Material != null ? new Material(m_Material) : new Material(); m_Instanced = true; }
                return m_Material;
            }
            set { m_Material = value; m_Instanced = true; }
        }
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.Clear();
            if (m_Block == null) return;
            foreach (var p in m_Block.m_Floats) properties.m_Floats[p.Key] = p.Value;
            foreach (var p in m_Block.m_Colors) properties.m_Colors[p.Key] = p.Value;
        }
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            m_Block = new MaterialPropertyBlock();
            foreach (var p in properties.m_Floats) m_Block.m_Floats[p.Key] = p.Value;
            foreach (var p in properties.m_Colors) m_Block.m_Colors[p.Key] = p.Value;
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public sealed class ParticleSystemRenderer : Renderer { }

    public sealed class ParticleSystem : Component
    {
        public float duration = 5f;
        public MinMaxGradient startColor = new MinMaxGradient(Color.white);
        public LayerMask collidesWith = -1;
        [NonSerialized] bool m_Playing;

        public bool isPlaying => m_Playing;
        public void Play() => m_Playing = true;
        public void Stop() => m_Playing = false;
        public void Clear() { }
        public MainModule main => new MainModule(this);
        public CollisionModule collision => new CollisionModule(this);

        public struct MainModule
        {
            readonly ParticleSystem m_Ps;
            internal MainModule(ParticleSystem ps) { m_Ps = ps; }
            public float duration { get => m_Ps.duration; set => m_Ps.duration = value; }
            public MinMaxGradient startColor { get => m_Ps.startColor; set => m_Ps.startColor = value; }
        }

        public struct CollisionModule
        {
            readonly ParticleSystem m_Ps;
            internal CollisionModule(ParticleSystem ps) { m_Ps = ps; }
            public LayerMask collidesWith { get => m_Ps.collidesWith; set => m_Ps.collidesWith = value; }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
        }
    }

    public class AudioClip : Object { }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        [NonSerialized] bool m_Playing;
        /// <summary>
        /// Stays true from Play until Stop, even with no clip or once a non-looping clip would have
        /// ended, whereas Unity's turns false when a non-looping clip finishes.
        /// </summary>
        public bool isPlaying => m_Playing;
        public void Play() => m_Playing = true;
        public void Stop() => m_Playing = false;
    }

    public sealed class Light : Behaviour { }

    public struct AnimatorStateInfo
    {
        public float normalizedTime { get; internal set; }
    }

    /// <summary>Keeps the state Play sets and its time; calls a state's animation-event functions
    /// (on the MonoBehaviours of this GameObject) once their time has run in that state.</summary>
    public sealed class Animator : Behaviour
    {
        [Serializable]
        public class AnimationEventData { public float time; public string function; }
        [Serializable]
        public class State { public string name; public float length = 1f; public List<AnimationEventData> events = new List<AnimationEventData>(); }

        public List<State> states = new List<State>();
        [NonSerialized] State m_State;
        [NonSerialized] string m_StateName;
        [NonSerialized] float m_Time;
        [NonSerialized] Dictionary<string, object> m_Params = new Dictionary<string, object>();
        [NonSerialized] static readonly List<Animator> s_Playing = new List<Animator>();

        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
        public void Play(string stateName, int layer) => Play(stateName, layer, float.NegativeInfinity);
        /// <summary>
        /// An unknown name is still taken here, leaving no state, so no animation events fire,
        /// whereas Unity warns and keeps the current state.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            bool same = m_StateName == stateName;
            m_StateName = stateName;
            m_State = states.Find(s => s.name == stateName);
            float len = m_State != null && m_State.length > 0 ? m_State.length : 1f;
            if (!float.IsNegativeInfinity(normalizedTime)) m_Time = normalizedTime * len;
            else if (!same) m_Time = 0f;
            if (!s_Playing.Contains(this)) s_Playing.Add(this);
        }
        public void StopPlayback() { }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            float len = m_State != null && m_State.length > 0 ? m_State.length : 1f;
            return new AnimatorStateInfo { normalizedTime = m_Time / len };
        }
        public void SetBool(string name, bool value) => m_Params[name] = value;
        public bool GetBool(string name) => m_Params.TryGetValue(name, out object v) && v is bool b && b;
        public void SetFloat(string name, float value) => m_Params[name] = value;

        internal static void StepAll(float dt)
        {
            s_Playing.RemoveAll(a => a.m_Destroyed);
            foreach (Animator a in s_Playing.ToArray())
                if (a.enabled && a.m_GameObject.m_InScene && a.m_GameObject.activeInHierarchy) a.Step(dt);
        }

        void Step(float dt)
        {
            State state = m_State;
            float from = m_Time, to = m_Time + dt;
            m_Time = to;
            if (state == null) return;
            foreach (AnimationEventData e in state.events.ToArray())
            {
                if (!(e.time > from || (from == 0f && e.time == 0f)) || e.time > to) continue;
                foreach (Component c in m_GameObject.m_Components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_Destroyed) Engine.SendMessage(mb, e.function);
                if (m_State != state) return; // an event function played another state
            }
        }

        internal static void Reset() => s_Playing.Clear();
    }

    public sealed class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public int cullingMask = -1;

        /// <summary>The first enabled camera tagged "MainCamera" on an active object.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.s_Objects)
                    if (!go.m_Destroyed && go.tag == "MainCamera" && go.activeInHierarchy)
                        foreach (Component c in go.m_Components)
                            if (c is Camera cam && cam.enabled && !cam.m_Destroyed) return cam;
                return null;
            }
        }

        public float aspect => (float)Screen.width / Screen.height;
        /// <summary>
        /// Always orthographic and axis-aligned: the orthographic flag and the camera's rotation
        /// are ignored here, whereas Unity projects in perspective when orthographic is false and
        /// applies the camera's rotation.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            float h = orthographicSize * 2f, w = h * aspect;
            return new Vector3(p.x + (position.x / Screen.width - 0.5f) * w, p.y + (position.y / Screen.height - 0.5f) * h, p.z + position.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = transform.position;
            float h = orthographicSize * 2f, w = h * aspect;
            return new Vector3(((position.x - p.x) / w + 0.5f) * Screen.width, ((position.y - p.y) / h + 0.5f) * Screen.height, position.z - p.z);
        }
        public Ray ScreenPointToRay(Vector3 position) => new Ray(ScreenToWorldPoint(position), Vector3.forward);
    }
}
