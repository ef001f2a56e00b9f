// Stand-in for the Unity engine: assets, media, settings, application, time, screen and GL,
// plain for this project (not Unity's code).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

    public class Texture : Object
    {
        internal int m_width, m_height;
        public virtual int width { get { return m_width; } }
        public virtual int height { get { return m_height; } }
    }

    public sealed class Texture2D : Texture
    {
        private Color[] pixels;
        internal TextureFormat format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The mipmap argument is ignored and no mip levels exist in this stub, unlike Unity, which
        /// builds a mip chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            Init(width, height, format);
        }

        private void Init(int w, int h, TextureFormat fmt)
        {
            m_width = Math.Max(0, w);
            m_height = Math.Max(0, h);
            format = fmt;
            pixels = new Color[m_width * m_height];
        }

        public Color[] GetPixels() { return (Color[])pixels.Clone(); }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            Color[] r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(pixels, (y + j) * m_width + x, r, j * blockWidth, blockWidth);
            return r;
        }

        public void SetPixel(int x, int y, Color color)
        {
            // A coordinate outside the texture is dropped here, unlike Unity, which clamps or
            // repeats it according to the texture's wrap mode.
            if (x < 0 || y < 0 || x >= m_width || y >= m_height) return;
            pixels[y * m_width + x] = color;
        }

        public void SetPixels(Color[] colors) { SetPixels(colors, 0); }

        /// <summary>
        /// The miplevel argument is ignored and the base level is always written, unlike Unity,
        /// which writes the given mip level.
        /// </summary>
        public void SetPixels(Color[] colors, int miplevel)
        {
            if (colors == null || colors.Length != pixels.Length) throw new ArgumentException("Texture2D.SetPixels: array size does not match the texture size");
            Array.Copy(colors, pixels, pixels.Length);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Texture2D.SetPixels: array is too small");
            for (int j = 0; j < blockHeight; j++)
                Array.Copy(colors, j * blockWidth, pixels, (y + j) * m_width + x, blockWidth);
        }

        private void CheckBlock(int x, int y, int w, int h)
        {
            if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > m_width || y + h > m_height)
                throw new ArgumentException("Texture2D: block " + x + "," + y + " " + w + "x" + h + " is outside the " + m_width + "x" + m_height + " texture");
        }

        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            Init(width, height, format);
            return true;
        }

        // Nothing to upload here.
        public void Apply() { }

        // Width and height from the PNG header (the pixels are not decoded).
        internal static Texture2D FromPng(string file)
        {
            int w = 1, h = 1;
            byte[] head = new byte[24];
            using (FileStream fs = File.OpenRead(file))
            {
                if (fs.Read(head, 0, 24) == 24 && head[1] == 'P' && head[2] == 'N' && head[3] == 'G')
                {
                    w = (head[16] << 24) | (head[17] << 16) | (head[18] << 8) | head[19];
                    h = (head[20] << 24) | (head[21] << 16) | (head[22] << 8) | head[23];
                }
            }
            Texture2D t = new Texture2D(w, h, TextureFormat.ARGB32, false);
            t.name = Path.GetFileNameWithoutExtension(file);
            return t;
        }
    }

    public sealed class Font : Object { }

    public sealed class Sprite : Object
    {
        internal Texture2D texture;
    }

    public sealed class Shader : Object { }

    public class Material : Object
    {
        // The shader's name is read from the source's `Shader "name"` line.
        public Material(string contents)
        {
            shader = new Shader();
            if (contents != null)
            {
                int i = contents.IndexOf('"');
                int j = i >= 0 ? contents.IndexOf('"', i + 1) : -1;
                if (j > i) shader.name = contents.Substring(i + 1, j - i - 1);
            }
            name = shader.name;
        }

        public Shader shader { get; set; }

        public bool SetPass(int pass) { return pass == 0; }
    }

    public sealed class AudioClip : Object
    {
        internal float m_length;
        internal bool ready = true;

        public bool isReadyToPlay { get { return ready; } }
        public float length { get { return m_length; } }

        // Length of an Ogg Vorbis file: the last page's granule position over the sample rate.
        internal static AudioClip FromBytes(string name, byte[] data)
        {
            AudioClip c = new AudioClip();
            c.name = name;
            if (data == null) return c;
            int id = IndexOf(data, Encoding.ASCII.GetBytes("\u0001vorbis"), 0);
            if (id < 0 || id + 16 > data.Length) return c;
            int rate = BitConverter.ToInt32(data, id + 12);
            byte[] oggs = Encoding.ASCII.GetBytes("OggS");
            for (int p = data.Length - 27; p >= 0; p--)
            {
                if (data[p] == oggs[0] && data[p + 1] == oggs[1] && data[p + 2] == oggs[2] && data[p + 3] == oggs[3])
                {
                    long granule = BitConverter.ToInt64(data, p + 6);
                    if (rate > 0 && granule > 0) c.m_length = (float)granule / rate;
                    break;
                }
            }
            return c;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int start)
        {
            for (int i = start; i <= data.Length - pattern.Length; i++)
            {
                int k = 0;
                while (k < pattern.Length && data[i + k] == pattern[k]) k++;
                if (k == pattern.Length) return i;
            }
            return -1;
        }
    }

    // Plays nothing aloud; keeps the play state and position, advanced by the frames.
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;
        public float time { get; set; }

        public void Play() { if (clip != null) isPlaying = true; }
        public void Pause() { isPlaying = false; }
        public void Stop() { isPlaying = false; time = 0; }

        internal void Advance(float dt)
        {
            if (!isPlaying || clip == null) return;
            time += dt;
            if (time >= clip.length)
            {
                if (loop && clip.length > 0) time %= clip.length;
                else Stop();
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        public bool isDone { get { return done; } }
        /// <summary>
        /// Progress jumps straight from 0 to 1 in this stub, unlike Unity, which reports
        /// intermediate values while the operation runs.
        /// </summary>
        public float progress { get { return done ? 1f : 0f; } }
    }

    public sealed class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    // No asset bundle format exists in this player, so no bundle holds anything.
    public sealed class AssetBundle : Object
    {
        private AssetBundle() { }

        public Object Load(string name) { return null; }
        public Object Load(string name, Type type) { return null; }
        public AssetBundleRequest LoadAsync(string name, Type type) { return new AssetBundleRequest { done = true }; }
    }

    // Reads file:// addresses at once; there is no network in this player.
    public sealed class WWW
    {
        private readonly byte[] data;

        public WWW(string url)
        {
            this.url = url;
            data = new byte[0];
            if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                string path = Uri.UnescapeDataString(url.Substring("file://".Length));
                try { data = File.ReadAllBytes(path); }
                catch (Exception e) { error = "Couldn't open file " + path + ": " + e.Message; }
            }
            else
            {
                error = "Cannot connect to destination host (" + url + "): no network in this player";
            }
        }

        public string url { get; private set; }
        public string error { get; private set; }
        /// <summary>
        /// isDone is true as soon as the object is constructed, unlike Unity, where it stays false
        /// until the download finishes.
        /// </summary>
        public bool isDone { get { return true; } }
        public float progress { get { return 1f; } }
        public byte[] bytes { get { return data; } }

        public AssetBundle assetBundle
        {
            get
            {
                Debug.LogError("The AssetBundle '" + url + "' can't be loaded: this player has no asset bundle format");
                return null;
            }
        }

        /// <summary>
        /// The threeD, stream and audioType arguments are ignored. Only Ogg Vorbis data yields a
        /// length, so a WAV clip reports length 0, unlike Unity, which decodes the audio.
        /// </summary>
        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
        {
            AudioClip c = AudioClip.FromBytes(Path.GetFileNameWithoutExtension(url ?? ""), error == null ? data : null);
            c.ready = error == null;
            return c;
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        internal static void Reset() { cache.Clear(); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        // Looks for Resources/path.* beside the running assembly; null when there is no such asset.
        private static Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string root = Path.Combine(AppContext.BaseDirectory, "Resources");
            string rel = path.Replace('\\', '/');
            int slash = rel.LastIndexOf('/');
            string dir = slash >= 0 ? Path.Combine(root, rel.Substring(0, slash)) : root;
            string stem = slash >= 0 ? rel.Substring(slash + 1) : rel;
            if (!Directory.Exists(dir)) return null;
            string[] files = Directory.GetFiles(dir);
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string f in files)
            {
                if (!string.Equals(Path.GetFileNameWithoutExtension(f), stem, StringComparison.OrdinalIgnoreCase)) continue;
                string ext = Path.GetExtension(f).ToLowerInvariant();
                bool sprite = type == typeof(Sprite);
                string key = f + (sprite ? "|sprite" : "");
                Object obj;
                if (!cache.TryGetValue(key, out obj) || obj == null)
                {
                    obj = Create(f, ext, sprite);
                    if (obj == null) continue;
                    cache[key] = obj;
                }
                if (type.IsInstanceOfType(obj)) return obj;
            }
            return null;
        }

        private static Object Create(string file, string ext, bool sprite)
        {
            string stem = Path.GetFileNameWithoutExtension(file);
            switch (ext)
            {
                case ".png":
                    Texture2D t = Texture2D.FromPng(file);
                    if (!sprite) return t;
                    return new Sprite { texture = t, name = stem };
                case ".ttf":
                case ".otf":
                case ".fon":
                case ".fnt":
                case ".fontsettings":
                case ".dfont":
                    return new Font { name = stem };
                case ".ogg":
                case ".wav":
                    return AudioClip.FromBytes(stem, File.ReadAllBytes(file));
                default:
                    return null;
            }
        }
    }

    // Kept in PlayerPrefs.txt in the working directory: one "kind<TAB>key<TAB>value" line each.
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;

        private static string FilePath { get { return Path.Combine(Directory.GetCurrentDirectory(), "PlayerPrefs.txt"); } }

        internal static void Reset() { values = null; }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                {
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        string[] p = line.Split('\t');
                        if (p.Length == 3) values[Unescape(p[0]) + "\t" + Unescape(p[1])] = Unescape(p[2]);
                    }
                }
                return values;
            }
        }

        private static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

        private static string Unescape(string s)
        {
            StringBuilder b = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else b.Append(s[i]);
            }
            return b.ToString();
        }

        private static void Set(string kind, string key, string value)
        {
            DeleteKey(key);
            Values[kind + "\t" + key] = value;
        }

        public static void SetInt(string key, int value) { Set("i", key, value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set("s", key, value ?? ""); }

        public static int GetInt(string key, int defaultValue)
        {
            string v;
            int r;
            return Values.TryGetValue("i\t" + key, out v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out r) ? r : defaultValue;
        }

        public static string GetString(string key, string defaultValue)
        {
            string v;
            return Values.TryGetValue("s\t" + key, out v) ? v : defaultValue;
        }

        public static void DeleteKey(string key)
        {
            Values.Remove("i\t" + key);
            Values.Remove("s\t" + key);
        }

        public static void Save()
        {
            if (values == null) return;
            List<string> lines = new List<string>();
            foreach (KeyValuePair<string, string> kv in values)
            {
                int tab = kv.Key.IndexOf('\t');
                lines.Add(Escape(kv.Key.Substring(0, tab)) + "\t" + Escape(kv.Key.Substring(tab + 1)) + "\t" + Escape(kv.Value));
            }
            File.WriteAllLines(FilePath, lines);
        }
    }

    public static class Application
    {
        public static bool isEditor { get { return false; } }

        // The level is built at the end of the frame.
        public static void LoadLevel(string name) { Player.pendingLevel = name; }

        /// <summary>
        /// The address is only printed to standard output, unlike Unity, which opens it in the
        /// system browser.
        /// </summary>
        public static void OpenURL(string url) { Console.Out.WriteLine("OpenURL: " + url); }

        // The run ends at the end of the frame, after OnApplicationQuit.
        public static void Quit() { Player.quitRequested = true; }
    }

    public static class Debug
    {
        private static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        public static void Log(object message) { Console.Out.WriteLine("[Log] " + Text(message)); }
        public static void LogWarning(object message) { Console.Out.WriteLine("[Warning] " + Text(message)); }
        public static void LogError(object message) { Console.Error.WriteLine("[Error] " + Text(message)); }
        internal static void LogException(Exception e) { Console.Error.WriteLine("[Exception] " + e); }
    }

    public static class Screen
    {
        internal static int w = 1280, h = 720;

        public static int width { get { return w; } }
        public static int height { get { return h; } }
        // Unknown here, as on a desktop that does not report it.
        public static float dpi { get { return 0f; } }
    }

    public static class Time
    {
        internal static float m_time, m_deltaTime, m_realtime;
        internal static int m_frameCount;
        internal static bool inFixedUpdate;

        internal static void Reset()
        {
            m_time = 0;
            m_deltaTime = 0;
            m_realtime = 0;
            m_frameCount = 0;
            inFixedUpdate = false;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }

        public static float time { get { return m_time; } }
        public static float deltaTime { get { return inFixedUpdate ? fixedDeltaTime : m_deltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float realtimeSinceStartup { get { return Player.Realtime(); } }
        public static int frameCount { get { return m_frameCount; } }
    }

    // Immediate-mode drawing: each Begin/End primitive drawn while rendering is counted in the frame's draw list.
    public static class GL
    {
        public const int LINES = 1;
        public const int TRIANGLES = 4;
        public const int TRIANGLE_STRIP = 5;
        public const int QUADS = 7;

        private static int mode = -1, count;
        private static float minX, minY, maxX, maxY;

        internal static void Reset() { mode = -1; count = 0; }

        public static void Begin(int mode)
        {
            GL.mode = mode;
            count = 0;
            minX = minY = float.MaxValue;
            maxX = maxY = float.MinValue;
        }

        public static void Vertex3(float x, float y, float z)
        {
            if (mode < 0) return;
            count++;
            minX = Math.Min(minX, x); maxX = Math.Max(maxX, x);
            minY = Math.Min(minY, y); maxY = Math.Max(maxY, y);
        }

        public static void Vertex(Vector3 v) { Vertex3(v.x, v.y, v.z); }

        public static void End()
        {
            if (mode < 0) return;
            if (Player.rendering && count > 0)
            {
                string kind = mode == LINES ? "GL.LINES" : mode == QUADS ? "GL.QUADS" : mode == TRIANGLE_STRIP ? "GL.TRIANGLE_STRIP" : "GL.TRIANGLES";
                // Pixel coordinates have a bottom-left origin; the rect is given in GUI coordinates.
                Rect r = new Rect(minX, Screen.height - maxY, maxX - minX, maxY - minY);
                Player.frameDraws.Add(new DrawCall { kind = kind, rect = r, text = count + " vertices" });
            }
            mode = -1;
        }

        /// <summary>
        /// Color, the matrix calls, InvalidateState and Viewport do nothing here, so vertices are
        /// recorded exactly as passed. In Unity these calls set the vertex color, transform and
        /// viewport.
        /// </summary>
        public static void Color(Color c) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix() { }
        public static void InvalidateState() { }
        public static void Viewport(Rect pixelRect) { }
    }
}
