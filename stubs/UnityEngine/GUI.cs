// Stand-in for the Unity engine: immediate-mode GUI (GUI, GUILayout, styles, events), plain for this project (not Unity's code).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

    public enum TextClipping { Overflow = 0, Clip = 1 }

    public enum ImagePosition { ImageLeft = 0, ImageAbove = 1, ImageOnly = 2, TextOnly = 3 }

    public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }

    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Ignore = 11, Used = 12,
        mouseDown = 0, mouseUp = 1, mouseMove = 2, mouseDrag = 3, keyDown = 4, keyUp = 5, scrollWheel = 6, repaint = 7, layout = 8, ignore = 11, used = 12
    }

    [Flags]
    public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8, Numeric = 16, CapsLock = 32, FunctionKey = 64 }

    public sealed class Event
    {
        // Mouse position in screen GUI coordinates (top-left origin); mousePosition is relative to the current group.
        internal Vector2 screenMouse;

        public Event() { }

        public Event(Event other)
        {
            if (other == null) return;
            type = other.type;
            screenMouse = other.screenMouse;
            delta = other.delta;
            button = other.button;
            keyCode = other.keyCode;
            character = other.character;
            modifiers = other.modifiers;
        }

        public static Event current { get; set; }

        public EventType type { get; set; }
        public Vector2 mousePosition
        {
            get { return screenMouse - GUIState.offset; }
            set { screenMouse = value + GUIState.offset; }
        }
        public Vector2 delta { get; set; }
        public int button { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public EventModifiers modifiers { get; set; }

        public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
        public bool isMouse { get { return type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag; } }

        public void Use() { type = EventType.Used; }

        public override string ToString() { return "Event:" + type; }
    }

    public class GUIContent
    {
        private static readonly GUIContent s_none = new GUIContent("");

        private string m_text = "";
        private string m_tooltip = "";

        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
        public GUIContent(GUIContent src) { if (src != null) { text = src.text; image = src.image; tooltip = src.tooltip; } }

        public static GUIContent none { get { return s_none; } }

        public string text { get { return m_text; } set { m_text = value ?? ""; } }
        public Texture image { get; set; }
        public string tooltip { get { return m_tooltip; } set { m_tooltip = value ?? ""; } }

        // What the draw list shows for this content.
        internal string Describe()
        {
            if (!string.IsNullOrEmpty(text)) return text;
            return image != null ? image.name : "";
        }
    }

    public sealed class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; } = Color.black;

        internal GUIStyleState Copy() { return new GUIStyleState { background = background, textColor = textColor }; }
    }

    public sealed class GUIStyle
    {
        // Size used when fontSize is 0, and the text measure: each character advances half the size, a line is 1.2 sizes.
        internal const int DefaultFontSize = 14;

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name;
            normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
            onNormal = other.onNormal.Copy(); onHover = other.onHover.Copy(); onActive = other.onActive.Copy(); onFocused = other.onFocused.Copy();
            border = other.border.Copy(); padding = other.padding.Copy(); margin = other.margin.Copy();
            alignment = other.alignment; clipping = other.clipping; contentOffset = other.contentOffset;
            fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight; font = other.font; fontSize = other.fontSize;
            imagePosition = other.imagePosition; stretchWidth = other.stretchWidth; stretchHeight = other.stretchHeight; wordWrap = other.wordWrap;
        }

        internal string name = "";

        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState active { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public GUIStyleState onNormal { get; set; } = new GUIStyleState();
        public GUIStyleState onHover { get; set; } = new GUIStyleState();
        public GUIStyleState onActive { get; set; } = new GUIStyleState();
        public GUIStyleState onFocused { get; set; } = new GUIStyleState();

        public RectOffset border { get; set; } = new RectOffset();
        public RectOffset padding { get; set; } = new RectOffset();
        internal RectOffset margin { get; set; } = new RectOffset();

        public TextAnchor alignment { get; set; }
        public TextClipping clipping { get; set; }
        public Vector2 contentOffset { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public Font font { get; set; }
        public int fontSize { get; set; }
        public ImagePosition imagePosition { get; set; }
        public bool stretchWidth { get; set; } = true;
        public bool stretchHeight { get; set; }
        public bool wordWrap { get; set; }

        internal float Size { get { return fontSize > 0 ? fontSize : DefaultFontSize; } }
        internal float Advance { get { return Size * 0.5f; } }
        public float lineHeight { get { return (float)Math.Ceiling(Size * 1.2f); } }

        public Vector2 CalcSize(GUIContent content)
        {
            string text = content == null ? "" : content.text;
            Texture image = content == null ? null : content.image;
            Vector2 t = TextSize(text);
            float iw = image != null ? image.width : 0, ih = image != null ? image.height : 0;
            float w, h;
            if (imagePosition == ImagePosition.ImageOnly && image != null) { w = iw; h = ih; }
            else if (imagePosition == ImagePosition.TextOnly || image == null) { w = t.x; h = t.y; }
            else if (imagePosition == ImagePosition.ImageAbove) { w = Math.Max(iw, t.x); h = ih + t.y; }
            else { w = iw + t.x; h = Math.Max(ih, t.y); }
            w += padding.horizontal;
            h += padding.vertical;
            if (fixedWidth > 0) w = fixedWidth;
            if (fixedHeight > 0) h = fixedHeight;
            return new Vector2(w, h);
        }

        public float CalcHeight(GUIContent content, float width)
        {
            if (fixedHeight > 0) return fixedHeight;
            if (!wordWrap) return CalcSize(content).y;
            string text = content == null ? "" : content.text;
            Texture image = content == null ? null : content.image;
            float avail = width - padding.horizontal;
            if (image != null && imagePosition == ImagePosition.ImageLeft) avail -= image.width;
            int perLine = Math.Max(1, (int)Math.Floor(avail / Advance));
            int lines = 0;
            foreach (string para in text.Split('\n')) lines += WrappedLines(para, perLine);
            float h = lines * lineHeight;
            if (image != null) h = imagePosition == ImagePosition.ImageAbove ? h + image.height : Math.Max(h, image.height);
            return h + padding.vertical;
        }

        private Vector2 TextSize(string text)
        {
            if (string.IsNullOrEmpty(text)) return new Vector2(0, lineHeight);
            string[] lines = text.Split('\n');
            int longest = 0;
            foreach (string l in lines) longest = Math.Max(longest, l.Length);
            return new Vector2(longest * Advance, lines.Length * lineHeight);
        }

        private static int WrappedLines(string para, int perLine)
        {
            int lines = 1, used = 0;
            foreach (string word in para.Split(' '))
            {
                int len = word.Length;
                int need = used == 0 ? len : used + 1 + len;
                if (need <= perLine) { used = need; continue; }
                if (used > 0) { lines++; used = 0; }
                while (len > perLine) { lines++; len -= perLine; }
                used = len;
            }
            return lines;
        }

        public static implicit operator GUIStyle(string str) { return GUI.skin.GetStyle(str); }

        public override string ToString() { return "GUIStyle '" + name + "'"; }
    }

    public sealed class GUISkin : Object
    {
        public GUIStyle box { get; set; }
        public GUIStyle button { get; set; }
        public GUIStyle label { get; set; }
        public GUIStyle textField { get; set; }
        public GUIStyle textArea { get; set; }
        public GUIStyle horizontalScrollbar { get; set; }
        public GUIStyle verticalScrollbar { get; set; }
        internal GUIStyle toggle, window, horizontalSlider, horizontalSliderThumb;

        internal static GUISkin CreateDefault()
        {
            GUISkin s = new GUISkin();
            s.name = "GameSkin";
            s.box = Make("box", 4, 4, 4, 4, TextAnchor.UpperCenter, true);
            s.button = Make("button", 6, 6, 3, 3, TextAnchor.MiddleCenter, false);
            s.label = Make("label", 2, 2, 2, 2, TextAnchor.UpperLeft, true);
            s.textField = Make("textfield", 3, 3, 3, 3, TextAnchor.UpperLeft, false);
            s.textArea = Make("textarea", 3, 3, 3, 3, TextAnchor.UpperLeft, true);
            s.toggle = Make("toggle", 15, 0, 3, 3, TextAnchor.UpperLeft, false);
            s.window = Make("window", 8, 8, 20, 8, TextAnchor.UpperCenter, false);
            s.horizontalSlider = Make("horizontalslider", 0, 0, 0, 0, TextAnchor.UpperLeft, false);
            s.horizontalSlider.fixedHeight = 12;
            s.horizontalSliderThumb = Make("horizontalsliderthumb", 0, 0, 0, 0, TextAnchor.UpperLeft, false);
            s.horizontalSliderThumb.fixedWidth = 10;
            s.horizontalSliderThumb.fixedHeight = 12;
            s.horizontalScrollbar = Make("horizontalscrollbar", 0, 0, 0, 0, TextAnchor.UpperLeft, false);
            s.horizontalScrollbar.fixedHeight = 15;
            s.verticalScrollbar = Make("verticalscrollbar", 0, 0, 0, 0, TextAnchor.UpperLeft, false);
            s.verticalScrollbar.fixedWidth = 15;
            s.verticalScrollbar.stretchWidth = false;
            return s;
        }

        private static GUIStyle Make(string name, int l, int r, int t, int b, TextAnchor anchor, bool wrap)
        {
            GUIStyle st = new GUIStyle();
            st.name = name;
            st.padding = new RectOffset(l, r, t, b);
            st.margin = new RectOffset(4, 4, 4, 4);
            st.alignment = anchor;
            st.wordWrap = wrap;
            st.normal.textColor = new Color(0.9f, 0.9f, 0.9f, 1);
            return st;
        }

        public GUIStyle GetStyle(string styleName)
        {
            foreach (GUIStyle st in new[] { box, button, label, textField, textArea, horizontalScrollbar, verticalScrollbar, toggle, window, horizontalSlider, horizontalSliderThumb })
                if (st != null && string.Equals(st.name, styleName, StringComparison.OrdinalIgnoreCase)) return st;
            Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
            return new GUIStyle { name = styleName ?? "" };
        }
    }

    // One draw of the Repaint pass (or a GL primitive) as the "screen" script command prints it.
    internal sealed class DrawCall
    {
        internal string kind;
        internal Rect rect;
        internal string text;
    }

    // The GUI state of the OnGUI call in progress: group offsets and clips, focus, the pressed point, layout.
    internal static class GUIState
    {
        internal static Vector2 offset;
        internal static Rect clip;
        private static readonly Stack<Vector2> offsets = new Stack<Vector2>();
        private static readonly Stack<Rect> clips = new Stack<Rect>();

        internal static MonoBehaviour behaviour;
        internal static string nextControlName;
        internal static string focusedName;
        internal static Rect? focusedRect;
        // Where the mouse went down on a control; cleared once the mouse-up has been handled.
        internal static Vector2? pressPos;

        internal static void Reset()
        {
            offset = Vector2.zero;
            offsets.Clear();
            clips.Clear();
            clip = new Rect(0, 0, Screen.width, Screen.height);
            behaviour = null;
            nextControlName = null;
            focusedName = null;
            focusedRect = null;
            pressPos = null;
            GUI.ResetState();
            GUILayout.Reset();
        }

        internal static void BeginCall(MonoBehaviour mb)
        {
            behaviour = mb;
            offset = Vector2.zero;
            offsets.Clear();
            clips.Clear();
            clip = new Rect(0, 0, Screen.width, Screen.height);
            nextControlName = null;
            GUI.ResetCallState();
            GUILayout.BeginCall(mb);
        }

        internal static void EndCall(MonoBehaviour mb)
        {
            GUILayout.EndCall(mb);
            behaviour = null;
            offset = Vector2.zero;
            offsets.Clear();
            clips.Clear();
        }

        internal static void PushGroup(Rect screenRect, Vector2 contentOrigin)
        {
            offsets.Push(offset);
            clips.Push(clip);
            offset = contentOrigin;
            clip = Intersect(clip, screenRect);
        }

        internal static void PopGroup()
        {
            if (offsets.Count == 0)
            {
                Debug.LogError("GUI Error: You are popping more GUIClips than you are pushing.");
                return;
            }
            offset = offsets.Pop();
            clip = clips.Pop();
        }

        private static Rect Intersect(Rect a, Rect b)
        {
            float x0 = Math.Max(a.xMin, b.xMin), y0 = Math.Max(a.yMin, b.yMin);
            float x1 = Math.Min(a.xMax, b.xMax), y1 = Math.Min(a.yMax, b.yMax);
            return new Rect(x0, y0, Math.Max(0, x1 - x0), Math.Max(0, y1 - y0));
        }

        internal static Rect ToScreen(Rect r) { return new Rect(r.x + offset.x, r.y + offset.y, r.width, r.height); }

        internal static string TakeName()
        {
            string n = nextControlName;
            nextControlName = null;
            return n;
        }

        internal static bool MouseIn(Rect screenRect)
        {
            Event e = Event.current;
            return e != null && screenRect.Contains(e.screenMouse) && clip.Contains(e.screenMouse);
        }

        internal static bool IsRepaint { get { return Event.current != null && Event.current.type == EventType.Repaint; } }

        internal static void Draw(string kind, Rect screenRect, string text)
        {
            if (!IsRepaint || !Player.rendering) return;
            if (!clip.Overlaps(screenRect) && !(screenRect.width == 0 || screenRect.height == 0)) return;
            Player.frameDraws.Add(new DrawCall { kind = kind, rect = screenRect, text = text ?? "" });
        }

        internal static void Tooltip(Rect screenRect, GUIContent content)
        {
            if (content != null && !string.IsNullOrEmpty(content.tooltip) && MouseIn(screenRect)) GUI.tooltip = content.tooltip;
        }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        private static GUISkin s_skin;
        private static GUISkin s_defaultSkin;

        /// <summary>
        /// These three colors are stored and reset for each call, but no draw in this stub reads
        /// them, so they have no effect on what is recorded; Unity tints controls with them.
        /// </summary>
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static string tooltip { get; set; } = "";
        /// <summary>
        /// Only RotateAroundPivot reads and writes this matrix; drawing and mouse hit tests here
        /// ignore it, while in Unity it transforms every GUI control.
        /// </summary>
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static GUISkin skin
        {
            get
            {
                if (s_defaultSkin == null) s_defaultSkin = GUISkin.CreateDefault();
                return s_skin ?? s_defaultSkin;
            }
            set { s_skin = value; }
        }

        // Lower depth is drawn on top and gets input first; kept per behaviour.
        public static int depth
        {
            get { return GUIState.behaviour != null ? GUIState.behaviour.guiDepth : 0; }
            set { if (GUIState.behaviour != null) GUIState.behaviour.guiDepth = value; }
        }

        internal static void ResetState()
        {
            s_defaultSkin = null;
            s_skin = null;
            ResetCallState();
        }

        internal static void ResetCallState()
        {
            color = Color.white;
            backgroundColor = Color.white;
            contentColor = Color.white;
            enabled = true;
            matrix = Matrix4x4.identity;
            tooltip = "";
            s_skin = null;
        }

        public static void BeginGroup(Rect position)
        {
            Rect s = GUIState.ToScreen(position);
            GUIState.PushGroup(s, s.position);
        }

        public static void EndGroup() { GUIState.PopGroup(); }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            return BeginScrollView(position, scrollPosition, viewRect, false, false);
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical)
        {
            Rect s = GUIState.ToScreen(position);
            Event e = Event.current;
            if (e != null && e.type == EventType.ScrollWheel && enabled && GUIState.MouseIn(s))
            {
                scrollPosition.y += e.delta.y * 20f;
                scrollPosition.x += e.delta.x * 20f;
                e.Use();
            }
            scrollPosition.x = Mathf.Clamp(scrollPosition.x, 0, Math.Max(0, viewRect.width - position.width));
            scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0, Math.Max(0, viewRect.height - position.height));
            GUIState.PushGroup(s, new Vector2(s.x - scrollPosition.x - viewRect.x, s.y - scrollPosition.y - viewRect.y));
            return scrollPosition;
        }

        public static void EndScrollView() { GUIState.PopGroup(); }

        public static void Box(Rect position, string text, GUIStyle style) { Box(position, new GUIContent(text), style); }
        public static void Box(Rect position, Texture image, GUIStyle style) { Box(position, new GUIContent(image), style); }

        /// <summary>
        /// The style argument is ignored in this stub: the box is recorded by its content alone.
        /// Unity draws, pads and aligns the box with the style.
        /// </summary>
        public static void Box(Rect position, GUIContent content, GUIStyle style) { DrawContent("Box", position, content); }

        public static void Label(Rect position, string text, GUIStyle style) { Label(position, new GUIContent(text), style); }

        /// <summary>
        /// As with Box, the style is unused in this stub, while Unity renders the label with it.
        /// </summary>
        public static void Label(Rect position, GUIContent content, GUIStyle style) { DrawContent("Label", position, content); }

        // A control that shows its content: named, with its tooltip, drawn; returns its screen rect.
        private static Rect DrawContent(string kind, Rect position, GUIContent content)
        {
            Rect s = GUIState.ToScreen(position);
            GUIState.TakeName();
            GUIState.Tooltip(s, content);
            GUIState.Draw(kind, s, content == null ? "" : content.Describe());
            return s;
        }

        public static void DrawTexture(Rect position, Texture image) { DrawTexture(position, image, ScaleMode.StretchToFill, true); }

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend)
        {
            // scaleMode and alphaBlend are ignored in this stub, and only the texture name is
            // recorded; Unity uses them to fit and blend the image in the rect.
            GUIState.Draw("DrawTexture", GUIState.ToScreen(position), image == null ? "null" : image.name);
        }

        public static bool Button(Rect position, string text, GUIStyle style) { return Button(position, new GUIContent(text), style); }

        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            // Drawing acts on Repaint only and the click on mouse events only.
            return DoClick(DrawContent("Button", position, content));
        }

        // True on the mouse-up inside the rect after a mouse-down inside it.
        internal static bool DoClick(Rect s)
        {
            Event e = Event.current;
            if (e == null || !enabled) return false;
            if (e.type == EventType.MouseDown && GUIState.MouseIn(s))
            {
                GUIState.pressPos = e.screenMouse;
                e.Use();
            }
            else if (e.type == EventType.MouseUp && GUIState.pressPos.HasValue && s.Contains(GUIState.pressPos.Value) && GUIState.MouseIn(s))
            {
                e.Use();
                return true;
            }
            return false;
        }

        /// <summary>
        /// The style argument is dropped here for both TextField and TextArea, while Unity draws
        /// the field with it.
        /// </summary>
        public static string TextField(Rect position, string text, GUIStyle style) { return DoTextField(position, text, false, "TextField"); }

        public static string TextArea(Rect position, string text, GUIStyle style) { return DoTextField(position, text, true, "TextArea"); }

        internal static string DoTextField(Rect position, string text, bool multiline, string kind)
        {
            Rect s = GUIState.ToScreen(position);
            string name = GUIState.TakeName();
            text = text ?? "";
            bool focused = GUIState.focusedName != null ? name == GUIState.focusedName : GUIState.focusedRect == s;
            Event e = Event.current;
            if (e != null && enabled)
            {
                if (e.type == EventType.MouseDown && GUIState.MouseIn(s))
                {
                    GUIState.focusedName = name;
                    GUIState.focusedRect = s;
                    e.Use();
                }
                else if (focused && e.type == EventType.KeyDown)
                {
                    char c = e.character;
                    // Only Backspace on the last character and characters appended at the end are
                    // handled in this stub; Unity's text field also keeps a caret and selection,
                    // and handles arrow keys and edits inside the text.
                    if (e.keyCode == KeyCode.Backspace)
                    {
                        if (text.Length > 0) text = text.Substring(0, text.Length - 1);
                        e.Use();
                    }
                    else if (c != '\0' && (!char.IsControl(c) || (multiline && c == '\n')))
                    {
                        text += c;
                        e.Use();
                    }
                }
            }
            GUIState.Draw(kind, s, text);
            return text;
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
        {
            return HorizontalSlider(position, value, leftValue, rightValue, skin.horizontalSlider, skin.horizontalSliderThumb);
        }

        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb)
        {
            // The slider and thumb styles go unused in this stub; Unity draws the track and the
            // thumb with them.
            Rect s = GUIState.ToScreen(position);
            GUIState.TakeName();
            Event e = Event.current;
            if (e != null && enabled && s.width > 0 && (e.type == EventType.MouseDown || e.type == EventType.MouseDrag) && GUIState.MouseIn(s))
            {
                value = leftValue + Mathf.Clamp01((e.screenMouse.x - s.x) / s.width) * (rightValue - leftValue);
                e.Use();
            }
            GUIState.Draw("HorizontalSlider", s, Format(value));
            return value;
        }

        public static float VerticalScrollbar(Rect position, float value, float size, float topValue, float bottomValue)
        {
            Rect s = GUIState.ToScreen(position);
            GUIState.TakeName();
            Event e = Event.current;
            if (e != null && enabled && s.height > 0 && (e.type == EventType.MouseDown || e.type == EventType.MouseDrag) && GUIState.MouseIn(s))
            {
                float v = topValue + (e.screenMouse.y - s.y) / s.height * (bottomValue - topValue) - size / 2f;
                value = Mathf.Clamp(v, Math.Min(topValue, bottomValue), Math.Max(topValue, bottomValue) - size);
                e.Use();
            }
            GUIState.Draw("VerticalScrollbar", s, Format(value));
            return value;
        }

        internal static string Format(float v) { return v.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture); }

        // The window is drawn where it is called; its function runs inside its rect.
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style)
        {
            Rect s = GUIState.ToScreen(clientRect);
            GUIState.TakeName();
            GUIState.Draw("Window", s, text);
            GUIState.PushGroup(s, s.position);
            try
            {
                if (func != null) func(id);
            }
            finally
            {
                GUIState.PopGroup();
            }
            return clientRect;
        }

        // Windows here are not dragged, reordered or focused.
        public static void DragWindow(Rect position) { }
        public static void BringWindowToFront(int windowID) { }
        public static void FocusWindow(int windowID) { }

        public static void SetNextControlName(string name) { GUIState.nextControlName = name; }

        public static void FocusControl(string name)
        {
            GUIState.focusedName = name;
            GUIState.focusedRect = null;
        }
    }

    public static class GUIUtility
    {
        public static Vector2 GUIToScreenPoint(Vector2 guiPoint) { return guiPoint + GUIState.offset; }
        public static Vector2 ScreenToGUIPoint(Vector2 screenPoint) { return screenPoint - GUIState.offset; }

        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            Vector2 p = GUIToScreenPoint(pivotPoint);
            GUI.matrix = Matrix4x4.Multiply(Matrix4x4.Multiply(Matrix4x4.Translate(p.x, p.y), Matrix4x4.RotateZ(angle)), Matrix4x4.Multiply(Matrix4x4.Translate(-p.x, -p.y), GUI.matrix));
        }
    }

    public sealed class GUILayoutOption
    {
        /// <summary>
        /// Only a minimum width is carried in this stub; Unity's layout options also cover fixed,
        /// maximum and expand settings for width and height.
        /// </summary>
        internal readonly float minWidth;
        internal GUILayoutOption(float minWidth) { this.minWidth = minWidth; }
    }

    // A plain two-pass layout: the Layout event records the entries of each group, the groups are then sized and
    // placed, and the other events read the placed rects back in the same order.
    public static class GUILayout
    {
        private const float Spacing = 4f;

        private sealed class Entry
        {
            internal float minW, minH;
            internal bool stretchW, stretchH, flexible;
            internal Rect rect;
            internal Group group;
        }

        private sealed class Group
        {
            internal bool horizontal;
            internal GUIStyle style;
            internal readonly List<Entry> entries = new List<Entry>();
            internal int cursor;
            internal Rect areaRect;
        }

        private sealed class CallLayout
        {
            internal readonly List<Group> roots = new List<Group>();
            internal int nextRoot;
        }

        private static readonly Dictionary<MonoBehaviour, CallLayout> layouts = new Dictionary<MonoBehaviour, CallLayout>();
        private static CallLayout current;
        private static readonly Stack<Group> stack = new Stack<Group>();
        private static bool recording;

        internal static void Reset()
        {
            layouts.Clear();
            current = null;
            stack.Clear();
        }

        internal static void BeginCall(MonoBehaviour mb)
        {
            stack.Clear();
            recording = Event.current != null && Event.current.type == EventType.Layout;
            if (recording || !layouts.TryGetValue(mb, out current))
            {
                current = new CallLayout();
                if (recording) layouts[mb] = current;
                Group root = new Group { areaRect = new Rect(0, 0, Screen.width, Screen.height) };
                current.roots.Add(root);
            }
            foreach (Group g in current.roots) ResetCursors(g);
            current.nextRoot = 1;
            stack.Push(current.roots[0]);
        }

        internal static void EndCall(MonoBehaviour mb)
        {
            if (recording)
            {
                foreach (Group g in current.roots)
                {
                    Measure(g, out _, out _);
                    Place(g, new Rect(0, 0, g.areaRect.width, g.areaRect.height));
                }
            }
            stack.Clear();
            current = null;
            recording = false;
        }

        private static void ResetCursors(Group g)
        {
            g.cursor = 0;
            foreach (Entry e in g.entries) if (e.group != null) ResetCursors(e.group);
        }

        private static Group Top
        {
            get
            {
                if (stack.Count == 0)
                {
                    // GUILayout used outside OnGUI: a throwaway group.
                    stack.Push(new Group { areaRect = new Rect(0, 0, Screen.width, Screen.height) });
                }
                return stack.Peek();
            }
        }

        // Records (Layout) or reads back (other events) the next entry of the current group.
        private static Entry Next(float minW, float minH, bool stretchW, bool stretchH, bool flexible, GUILayoutOption[] options)
        {
            Group g = Top;
            if (options != null)
                foreach (GUILayoutOption o in options) if (o != null) minW = Math.Max(minW, o.minWidth);
            if (recording)
            {
                Entry e = new Entry { minW = minW, minH = minH, stretchW = stretchW, stretchH = stretchH, flexible = flexible };
                e.rect = new Rect(0, 0, minW, minH);
                g.entries.Add(e);
                return e;
            }
            if (g.cursor < g.entries.Count) return g.entries[g.cursor++];
            // The controls differ from those of the Layout event: nothing to place this one by.
            return new Entry { minW = minW, minH = minH, rect = new Rect(0, 0, 0, 0) };
        }

        private static void Measure(Group g, out float w, out float h)
        {
            float pw = g.style != null ? g.style.padding.horizontal : 0, ph = g.style != null ? g.style.padding.vertical : 0;
            w = 0; h = 0;
            int n = 0;
            foreach (Entry e in g.entries)
            {
                if (e.group != null) Measure(e.group, out e.minW, out e.minH);
                if (g.horizontal) { w += e.minW; h = Math.Max(h, e.minH); }
                else { h += e.minH; w = Math.Max(w, e.minW); }
                n++;
            }
            if (n > 1)
            {
                if (g.horizontal) w += Spacing * (n - 1);
                else h += Spacing * (n - 1);
            }
            w += pw;
            h += ph;
        }

        private static void Place(Group g, Rect r)
        {
            RectOffset pad = g.style != null ? g.style.padding : new RectOffset();
            Rect inner = new Rect(r.x + pad.left, r.y + pad.top, Math.Max(0, r.width - pad.horizontal), Math.Max(0, r.height - pad.vertical));
            int n = g.entries.Count;
            if (n == 0) return;
            float used = Spacing * (n - 1);
            int flex = 0, stretch = 0;
            foreach (Entry e in g.entries)
            {
                used += g.horizontal ? e.minW : e.minH;
                if (e.flexible) flex++;
                else if (g.horizontal ? e.stretchW : e.stretchH) stretch++;
            }
            float extra = Math.Max(0, (g.horizontal ? inner.width : inner.height) - used);
            float pos = g.horizontal ? inner.x : inner.y;
            foreach (Entry e in g.entries)
            {
                bool grows = flex > 0 ? e.flexible : (g.horizontal ? e.stretchW : e.stretchH);
                float share = grows ? extra / (flex > 0 ? flex : stretch) : 0;
                if (g.horizontal)
                {
                    float h = e.stretchH || e.group != null ? Math.Max(e.minH, inner.height) : e.minH;
                    e.rect = new Rect(pos, inner.y, e.minW + share, e.group != null ? e.minH : h);
                    pos += e.rect.width + Spacing;
                }
                else
                {
                    float w = e.stretchW || e.group != null ? Math.Max(e.minW, inner.width) : e.minW;
                    e.rect = new Rect(inner.x, pos, w, e.minH + share);
                    pos += e.rect.height + Spacing;
                }
                if (e.group != null) Place(e.group, e.rect);
            }
        }

        public static void BeginArea(Rect screenRect)
        {
            Group g;
            if (recording)
            {
                g = new Group { areaRect = screenRect };
                current.roots.Add(g);
            }
            else if (current != null && current.nextRoot < current.roots.Count)
            {
                g = current.roots[current.nextRoot++];
            }
            else
            {
                g = new Group { areaRect = screenRect };
            }
            g.areaRect = screenRect;
            GUI.BeginGroup(screenRect);
            stack.Push(g);
        }

        public static void EndArea()
        {
            if (stack.Count > 1) stack.Pop();
            GUI.EndGroup();
        }

        public static void BeginHorizontal(params GUILayoutOption[] options) { BeginLayoutGroup(true, null, options); }
        public static void BeginVertical(params GUILayoutOption[] options) { BeginLayoutGroup(false, null, options); }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { BeginLayoutGroup(false, style, options); }
        public static void EndHorizontal() { EndLayoutGroup(); }
        public static void EndVertical() { EndLayoutGroup(); }

        private static void BeginLayoutGroup(bool horizontal, GUIStyle style, GUILayoutOption[] options)
        {
            Entry e = Next(0, 0, true, false, false, options);
            if (e.group == null) e.group = new Group { horizontal = horizontal, style = style };
            if (style != null) GUI.Box(e.rect, GUIContent.none, style);
            stack.Push(e.group);
        }

        private static void EndLayoutGroup()
        {
            if (stack.Count > 1) stack.Pop();
        }

        public static void FlexibleSpace() { Next(0, 0, false, false, true, null); }

        public static void Space(float pixels)
        {
            bool horizontal = Top.horizontal;
            Next(horizontal ? pixels : 0, horizontal ? 0 : pixels, false, false, false, null);
        }

        public static GUILayoutOption MinWidth(float minWidth) { return new GUILayoutOption(minWidth); }

        private static Rect ControlRect(GUIContent content, GUIStyle style, GUILayoutOption[] options)
        {
            Vector2 size = style.CalcSize(content);
            // Word-wrapped text takes the width it is given rather than its one-line width.
            return Next(style.wordWrap ? 0 : size.x, size.y, style.stretchWidth || style.wordWrap, style.stretchHeight, false, options).rect;
        }

        public static void Label(string text, params GUILayoutOption[] options) { Label(text, GUI.skin.label, options); }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUIContent c = new GUIContent(text);
            GUI.Label(ControlRect(c, style, options), c, style);
        }

        public static bool Button(string text, params GUILayoutOption[] options) { return Button(text, GUI.skin.button, options); }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            GUIContent c = new GUIContent(text);
            return GUI.Button(ControlRect(c, style, options), c, style);
        }

        public static string TextField(string text, params GUILayoutOption[] options)
        {
            GUIStyle style = GUI.skin.textField;
            Rect r = ControlRect(new GUIContent(text), style, options);
            return GUI.DoTextField(r, text, false, "TextField");
        }

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            GUIStyle style = GUI.skin.toggle;
            GUIContent c = new GUIContent(text);
            Rect r = ControlRect(c, style, options);
            Rect s = GUIState.ToScreen(r);
            GUIState.TakeName();
            if (GUI.DoClick(s)) value = !value;
            GUIState.Draw("Toggle", s, (value ? "[x] " : "[ ] ") + text);
            return value;
        }

        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options)
        {
            GUIStyle style = GUI.skin.horizontalSlider;
            Rect r = Next(50, style.fixedHeight, true, false, false, options).rect;
            return GUI.HorizontalSlider(r, value, leftValue, rightValue, style, GUI.skin.horizontalSliderThumb);
        }
    }
}
