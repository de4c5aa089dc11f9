// Stand-in for the engine's (Unity's) rendering, sound, animation, assets and video. Nothing is
// drawn (a renderer is not rebuilt); each part keeps the state the game sets and reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
        public Material(string name) { this.name = name; }
        public Material(Material source) { name = source.name; color = source.color; }
    }

    /// <summary>Materials are per-renderer copies, made on first access as in the engine.</summary>
    public class Renderer : Component
    {
        Material[] _materials = { new Material("Default-Material") };
        Renderer _owner;

        public Material[] materials
        {
            get
            {
                if (_owner != this) { _materials = _materials.Select(m => m == null ? null : new Material(m)).ToArray(); _owner = this; }
                return (Material[])_materials.Clone();
            }
            set { _materials = (Material[])value.Clone(); _owner = null; }
        }
        public Material material
        {
            get => materials.FirstOrDefault();
            set { _materials = new[] { value }; _owner = null; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        Vector3[] _positions = new Vector3[0];
        public int positionCount { get => _positions.Length; set => Array.Resize(ref _positions, value); }
        public void SetPositions(Vector3[] positions) { Array.Copy(positions, _positions, Math.Min(positions.Length, _positions.Length)); }
        public Vector3 GetPosition(int index) => _positions[index];
    }

    public class Camera : Behaviour { }
    public class Light : Behaviour { }

    public class AudioSource : Behaviour
    {
        public int PlayCount { get; private set; }
        public void Play() { PlayCount++; }
        /// <summary>
        /// Stop does nothing here and no playing state is kept, unlike Unity, where Stop ends
        /// playback.
        /// </summary>
        public void Stop() { }
    }

    public class ParticleSystem : Component
    {
        public struct Particle { public Vector3 position { get; set; } }

        public struct EmissionModule
        {
            internal ParticleSystem system;
            public bool enabled { get => system._emitting; set => system._emitting = value; }
        }

        internal bool _emitting = true;
        List<Particle> _particles = new List<Particle>();
        /// <summary>How many particles one Play emits while emission is on.</summary>
        const int BurstCount = 10;
        public bool isPlaying { get; private set; }
        public int particleCount => _particles.Count;
        public EmissionModule emission => new EmissionModule { system = this };

        /// <summary>
        /// Unlike Unity, one Play adds a fixed burst at once, spread in x and y only, and the
        /// particles never move or expire.
        /// </summary>
        public void Play()
        {
            isPlaying = true;
            if (!_emitting) return;
            for (int i = 0; i < BurstCount; i++)
                _particles.Add(new Particle { position = transform.position + new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0) });
        }
        /// <summary>
        /// Stop clears the live particles here, while Unity's default Stop only ends emission and
        /// lets them finish.
        /// </summary>
        public void Stop() { isPlaying = false; _particles.Clear(); }
        public int GetParticles(Particle[] particles)
        {
            int n = Math.Min(particles.Length, _particles.Count);
            _particles.CopyTo(0, particles, 0, n);
            return n;
        }
        public void SetParticles(Particle[] particles, int size) { _particles = particles.Take(size).ToList(); }

        internal override Component CloneFor(GameObject go)
        {
            var ps = (ParticleSystem)base.CloneFor(go);
            ps._particles = new List<Particle>();
            ps.isPlaying = false;
            return ps;
        }
    }

    /// <summary>Plays no clips: a trigger the scene gave timed events sends them as messages at
    /// those times, as an animation clip's events would. "Skip" sends what is left now.</summary>
    public class Animator : Behaviour
    {
        Dictionary<string, List<(float time, string message)>> _events = new Dictionary<string, List<(float, string)>>();
        List<string> _pending = new List<string>();

        public void AddEvent(string trigger, float time, string message)
        {
            if (!_events.ContainsKey(trigger)) _events[trigger] = new List<(float, string)>();
            _events[trigger].Add((time, message));
        }

        public void SetTrigger(string name)
        {
            if (name == "Skip")
            {
                foreach (string m in _pending.ToArray()) Send(m);
                return;
            }
            if (!_events.TryGetValue(name, out var list)) return;
            foreach (var e in list.OrderBy(e => e.time))
            {
                _pending.Add(e.message);
                string message = e.message;
                Host.Schedule(e.time, true, () => Send(message));
            }
        }

        void Send(string message)
        {
            if (!_pending.Remove(message) || this == null) return;
            gameObject.SendMessage(message, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// The value is ignored here, unlike Unity, which stores the parameter for transitions.
        /// </summary>
        public void SetInteger(string name, int value) { }
        public void Rebind() { _pending.Clear(); }

        internal override Component CloneFor(GameObject go)
        {
            var a = (Animator)base.CloneFor(go);
            a._pending = new List<string>();
            return a;
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        /// <summary>Reads the size from a PNG or JPEG header; false for other bytes.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only the size is read and no pixels are kept, while Unity decodes the image into the
            // texture.
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = BigEndian(data, 16);
                height = BigEndian(data, 20);
                return true;
            }
            if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 9 < data.Length;)
                {
                    if (data[i] != 0xFF) return false;
                    byte marker = data[i + 1];
                    int length = data[i + 2] << 8 | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC2)
                    {
                        height = data[i + 5] << 8 | data[i + 6];
                        width = data[i + 7] << 8 | data[i + 8];
                        return true;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }

        static int BigEndian(byte[] d, int i) => d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3];

        /// <summary>A valid all-black greyscale PNG of the given size.</summary>
        public static byte[] BlankPng(int width, int height)
        {
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var header = new byte[13];
            Put(header, 0, width); Put(header, 4, height);
            header[8] = 8; // bit depth, greyscale
            Chunk(png, "IHDR", header);
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
                for (int y = 0; y < height; y++) z.Write(new byte[width + 1]);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Put(byte[] d, int i, int v) { d[i] = (byte)(v >> 24); d[i + 1] = (byte)(v >> 16); d[i + 2] = (byte)(v >> 8); d[i + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4]; Put(len, 0, data.Length); s.Write(len);
            byte[] body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(body);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            var c = new byte[4]; Put(c, 0, (int)~crc); s.Write(c);
        }
    }

    public class Sprite : Object
    {
        public Rect rect { get; private set; }
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The pivot is ignored, unlike Unity, where the sprite keeps it.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, name = texture.name };
        internal static Sprite Blank(string name) => new Sprite { name = name, texture = new Texture2D(64, 64), rect = new Rect(0, 0, 64, 64) };
    }

    /// <summary>A placeholder bundle is a text file, one asset name a line; assets are blank.</summary>
    public class AssetBundle : Object
    {
        List<string> _names;
        readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path)) return null;
            return new AssetBundle { name = Path.GetFileName(path), _names = File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0).ToList() };
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            // A name that is not listed gives null. Only Material, Sprite and GameObject are made,
            // and any other type gives null, where Unity loads any asset type the bundle holds.
            if (!_names.Contains(name)) return null;
            if (_loaded.TryGetValue(name + typeof(T).Name, out Object o)) return o as T;
            Object asset = null;
            if (typeof(T) == typeof(Material)) asset = new Material(name);
            else if (typeof(T) == typeof(Sprite)) asset = Sprite.Blank(name);
            else if (typeof(T) == typeof(GameObject))
            {
                var go = new GameObject(name);
                go.AddComponent<Animator>();
                var body = new GameObject("body");
                body.AddComponent<MeshRenderer>();
                body.transform.SetParent(go.transform, false);
                asset = Host.MakeAsset(go);
            }
            _loaded[name + typeof(T).Name] = asset;
            return asset as T;
        }

        public T[] LoadAllAssets<T>() where T : Object => _names.Select(LoadAsset<T>).Where(a => a != null).ToArray();

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (Object o in _loaded.Values) o._destroyed = true;
            _loaded.Clear();
        }
    }
}

namespace UnityEngine.Sprites
{
    public static class DataUtility
    {
        /// <summary>
        /// This is always the whole texture, unlike Unity, which gives the sprite's place in its
        /// atlas texture.
        /// </summary>
        public static Vector4 GetOuterUV(Sprite sprite) => new Vector4(0, 0, 1, 1);
    }
}

namespace UnityEngine.Video
{
    /// <summary>Prepared when the file at url exists; an error otherwise. Nothing is decoded.</summary>
    public class VideoPlayer : Behaviour
    {
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public event ErrorEventHandler errorReceived;

        public string url { get; set; }
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public Texture texture { get; private set; }

        public void Prepare()
        {
            bool exists = File.Exists(url);
            Host.Post(() =>
            {
                if (exists)
                {
                    isPrepared = true;
                    // The texture is sized to the screen, not to the video as in Unity.
                    texture = new Texture2D(Screen.width, Screen.height);
                }
                else errorReceived?.Invoke(this, "file not found: " + url);
            });
        }
        /// <summary>
        /// Before preparation Play does nothing here, while Unity's Play prepares the video first.
        /// </summary>
        public void Play() { if (isPrepared) isPlaying = true; }
        public void Stop() { isPlaying = false; isPrepared = false; }
    }
}
