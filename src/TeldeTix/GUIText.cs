/*
 * Draws one unstyled text label through Unity's immediate-mode GUI, using a font supplied by a
 * Mobile.FontProvider. Every setter that affects layout (font provider, maximal font size, maximal
 * width and height, word wrap, text) first resets Size to zero. It then recomputes Size once a
 * font and non-empty localized text are available: through Mobile.Calc.CalcSize when a width or
 * height bound is set, otherwise through GUIStyle.CalcSize. GUIRect places a Size-sized rectangle
 * around PixelOffset according to the anchor, and Render draws the label there on each GUI pass.
 * LocalizedGUIContent keeps the localized string and the measured GUIContent in step.
 */
using UnityEngine;

namespace TeldeTix {
    /// <summary>
    /// Pairs a localized string with a lazily created GUIContent whose text is kept equal to the
    /// string's LocalizedValue; being a struct, each copy holds its own reference, and a copy taken
    /// before the first text assignment has none yet.
    /// </summary>
    public struct LocalizedGUIContent {
        private TeldeTix.Localization.String internalText;

        private UnityEngine.GUIContent wrappedObject;

        /// <summary>
        /// Creates the GUIContent on first access and stores it in this struct instance, so later
        /// reads through the same variable return the same object.
        /// </summary>
        private UnityEngine.GUIContent WrappedObject {
            get {
                if(wrappedObject == null) {
                    wrappedObject = new UnityEngine.GUIContent();
                }
                return wrappedObject;
            }
        }

        public TeldeTix.Localization.String text {
            get { return internalText; }
            // Assigning also pushes the localized form into the GUIContent, which is what
            // style.CalcSize measures in GUIText.
            set {
                internalText = value;
                WrappedObject.text = internalText.LocalizedValue;
            }
        }

        /// <summary>
        /// Returns the wrapped GUIContent of the copy passed in; if that copy never had text
        /// assigned, a new empty GUIContent is created and returned.
        /// </summary>
        public static implicit operator UnityEngine.GUIContent(LocalizedGUIContent other) {
            return other.WrappedObject;
        }
    }



    /// <summary>
    /// A simple class to render GUI strings.
    /// It does not support styles.
    /// </summary>
    public class GUIText {
        private Mobile.FontProvider fontProvider;

        private LocalizedGUIContent content = new LocalizedGUIContent();

        /// <summary>
        /// Size limit passed to the font provider and to Mobile.Calc.CalcSize; while it is null no
        /// font is chosen and Size stays zero.
        /// </summary>
        private int? maximalFontSize;

        /// <summary>
        /// Non-null only while both fontProvider and maximalFontSize are non-null, because it is
        /// only filled after both are checked and cleared when either becomes null; this lets the
        /// setters read maximalFontSize.Value once this font is known to be set.
        /// </summary>
        private Font largestFontAllowed;

        /// <summary>
        /// Optional measuring bounds; when only one is set, a missing width is passed as
        /// float.MaxValue and a missing height as 0.
        /// </summary>
        private float? maxHeight;
        private float? maxWidth;

        /// <summary>
        /// Shared by measuring and drawing, so font, alignment and word wrap set here affect both
        /// Size and Render.
        /// </summary>
        private GUIStyle style = new GUIStyle();

        /// <summary>
        /// Starts visible, with black text, overflow clipping and middle-center alignment; nothing
        /// is drawn until a font provider and a maximal font size have both been given.
        /// </summary>
        public GUIText()
            : base() {

            this.Visible = true;

            style.normal.textColor = Color.black;
            style.clipping = TextClipping.Overflow;
            style.alignment = TextAnchor.MiddleCenter;
        }

        public Color Color {
            get { return style.normal.textColor; }
            set { style.normal.textColor = value; }
        }

        public TextAnchor Anchor {
            get { return style.alignment; }
            set { style.alignment = value; }
        }

        public Mobile.FontProvider FontProvider {
            get { return fontProvider; }
            set {
                fontProvider = value;
                // Size is cleared first so it stays zero whenever one of the checks below stops
                // the recomputation; the other setters follow the same pattern.
                Size = Vector2.zero;


                if(fontProvider == null) {
                    largestFontAllowed = null;
                    return;
                }
                if(maximalFontSize == null) {
                    return;
                }

                // The requested font is installed in the style even when the provider returns
                // null, which makes Render skip drawing.
                largestFontAllowed = fontProvider.GetFont(maximalFontSize.Value);

                style.font = largestFontAllowed;
                if(largestFontAllowed == null) {
                    return;
                }
                if(string.IsNullOrEmpty(content.text.LocalizedValue)) {
                    return;
                }


                int resultingFontSize;
                // With a bound, for example MaximalWidth 200 and no height, the limit passed is
                // (200, 0) together with maximalFontSize; the font size reported through
                // resultingFontSize is discarded.
                if(maxHeight != null || maxWidth != null) {
                    Size = Mobile.Calc.CalcSize(style, fontProvider, content.text.LocalizedValue, new Vector2(maxWidth != null ? maxWidth.Value : float.MaxValue, maxHeight != null ? maxHeight.Value : 0), maximalFontSize.Value, out resultingFontSize);
                }
                else {
                    // Without bounds, the style measures the whole text at the installed font.
                    Size = style.CalcSize(content);
                }
            }
        }

        public int? MaximalFontSize {
            get { return maximalFontSize; }
            set {
                // Returns early when the old and new values are both null or hold the same size; a
                // change from null to a value, or back, recomputes.
                if((maximalFontSize != null) == (value != null)) {
                    if(maximalFontSize == null || maximalFontSize.Value == value.Value) {
                        return;
                    }
                }

                maximalFontSize = value;
                Size = Vector2.zero;

                // A null size clears the font reference, so no later setter measures text until a
                // size is given again.
                if(maximalFontSize == null) {
                    largestFontAllowed = null;
                    return;
                }
                if(fontProvider == null) {
                    return;
                }

                largestFontAllowed = fontProvider.GetFont(maximalFontSize.Value);

                style.font = largestFontAllowed;
                if(largestFontAllowed == null) {
                    return;
                }
                if(string.IsNullOrEmpty(content.text.LocalizedValue)) {
                    return;
                }

                int resultingFontSize;
                if(maxHeight != null || maxWidth != null) {
                    Size = Mobile.Calc.CalcSize(style, fontProvider, content.text.LocalizedValue, new Vector2(maxWidth != null ? maxWidth.Value : float.MaxValue, maxHeight != null ? maxHeight.Value : 0), maximalFontSize.Value, out resultingFontSize);
                }
                else {
                    Size = style.CalcSize(content);
                }
            }
        }

        public float? MaximalHeight {
            get { return maxHeight; }
            set {
                if((maxHeight != null) == (value != null)) {
                    // Mathf.Approximately treats nearly equal heights as unchanged, so float noise
                    // does not trigger a recomputation.
                    if(maxHeight == null || Mathf.Approximately(maxHeight.Value, value.Value)) {
                        return;
                    }
                }

                maxHeight = value;
                Size = Vector2.zero;

                // style.font is reassigned from largestFontAllowed before measuring, so this
                // measurement uses the font chosen for maximalFontSize.
                style.font = largestFontAllowed;
                if(largestFontAllowed == null) {
                    return;
                }
                if(string.IsNullOrEmpty(content.text.LocalizedValue)) {
                    return;
                }

                int resultingFontSize;
                if(maxHeight != null || maxWidth != null) {
                    Size = Mobile.Calc.CalcSize(style, fontProvider, content.text.LocalizedValue, new Vector2(maxWidth != null ? maxWidth.Value : float.MaxValue, maxHeight != null ? maxHeight.Value : 0), maximalFontSize.Value, out resultingFontSize);
                }
                else {
                    Size = style.CalcSize(content);
                }
            }
        }


        /// <value>
        /// If true, then the content will be rendered using multiple lines with the limitation set as <see cref="MaximalWidth"/>.
        /// </value>
        public bool WordWrap {
            get { return style.wordWrap; }
            set {
                if(style.wordWrap == value) {
                    return;
                }
                // Word wrap changes how the style lays out the text, so Size is remeasured under
                // the same rules as in the other setters.
                style.wordWrap = value;
                Size = Vector2.zero;

                style.font = largestFontAllowed;
                if(largestFontAllowed == null) {
                    return;
                }
                if(string.IsNullOrEmpty(content.text.LocalizedValue)) {
                    return;
                }

                int resultingFontSize;
                if(maxHeight != null || maxWidth != null) {
                    Size = Mobile.Calc.CalcSize(style, fontProvider, content.text.LocalizedValue, new Vector2(maxWidth != null ? maxWidth.Value : float.MaxValue, maxHeight != null ? maxHeight.Value : 0), maximalFontSize.Value, out resultingFontSize);
                }
                else {
                    Size = style.CalcSize(content);
                }
            }
        }

        public float? MaximalWidth {
            get { return maxWidth; }
            set {
                if((maxWidth != null) == (value != null)) {
                    if(maxWidth == null || Mathf.Approximately(maxWidth.Value, value.Value)) {
                        return;
                    }
                }
                maxWidth = value;
                Size = Vector2.zero;

                style.font = largestFontAllowed;
                if(largestFontAllowed == null) {
                    return;
                }
                if(string.IsNullOrEmpty(content.text.LocalizedValue)) {
                    return;
                }

                int resultingFontSize;
                if(maxHeight != null || maxWidth != null) {
                    Size = Mobile.Calc.CalcSize(style, fontProvider, content.text.LocalizedValue, new Vector2(maxWidth != null ? maxWidth.Value : float.MaxValue, maxHeight != null ? maxHeight.Value : 0), maximalFontSize.Value, out resultingFontSize);
                }
                else {
                    Size = style.CalcSize(content);
                }
            }
        }


        /// <value>The rectangle in the screen coordinates.</value>
        public Rect ScreenRect {
            get {
                Rect result = GUIRect;

                // Flips to a bottom-up y: with Screen.Height 600, a GUI rect at y 540 with height
                // 20 becomes y 40.
                result.y = Screen.Height - (result.y + result.height);

                return result;
            }
        }

        /// <value>The rectangle in the GUI coordinates</value>
        public Rect GUIRect {
            get {
                Rect result;

                Vector2 offset = PixelOffset;
                // PixelOffset counts y from the bottom of the screen, so it is flipped into GUI
                // coordinates, where y grows downward; the anchor then decides which point of the
                // rectangle sits at the offset.
                result = new Rect(offset.x, Screen.Height - PixelOffset.y, Size.x, Size.y);


                // adjusting based on the position
                if(style.alignment == TextAnchor.LowerCenter) {
                    result.x -= result.width / 2;
                    result.y -= result.height;
                }
                else if(style.alignment == TextAnchor.LowerLeft) {
                    result.y -= result.height;
                }
                else if(style.alignment == TextAnchor.LowerRight) {
                    result.x -= result.width;
                    result.y -= result.height;
                }
                else if(style.alignment == TextAnchor.MiddleCenter) {
                    // For MiddleCenter with offset (100, 50), Size (80, 20) and Screen.Height 600,
                    // the rectangle starts at (100, 550) and moves to (60, 540).
                    result.x -= result.width / 2;
                    result.y -= result.height / 2;
                }
                else if(style.alignment == TextAnchor.MiddleLeft) {
                    result.y -= result.height / 2;
                }
                else if(style.alignment == TextAnchor.MiddleRight) {
                    result.x -= result.width;
                    result.y -= result.height / 2;
                }
                else if(style.alignment == TextAnchor.UpperCenter) {
                    result.x -= result.width / 2;
                }
                else if(style.alignment == TextAnchor.UpperRight) {
                    result.x -= result.width;
                }

                // UpperLeft, and any anchor not listed, keeps the offset as the top-left corner.
                return result;
            }
        }

        /// <summary>
        /// Anchor point in pixels, with y counted from the bottom of the screen.
        /// </summary>
        public Vector2 PixelOffset { get; set; }

        public bool Visible { get; set; }

        public string Text {
            get { return content.text.RawValue; }
            set {
                // The string is converted to a Localization.String and copied into the wrapped
                // GUIContent.
                content.text = value;
                Size = Vector2.zero;

                if(string.IsNullOrEmpty(content.text.LocalizedValue)) {
                    return;
                }
                // Unlike the other setters, style.font is reassigned only after both checks pass.
                if(largestFontAllowed == null) {
                    return;
                }

                style.font = largestFontAllowed;
                int resultingFontSize;
                if(maxHeight != null || maxWidth != null) {
                    Size = Mobile.Calc.CalcSize(style, fontProvider, content.text.LocalizedValue, new Vector2(maxWidth != null ? maxWidth.Value : float.MaxValue, maxHeight != null ? maxHeight.Value : 0), maximalFontSize.Value, out resultingFontSize);
                }
                else {
                    Size = style.CalcSize(content);
                }
            }
        }

        /// <summary>
        /// Zero until a measurement succeeds; callers can read it to lay out around the label.
        /// </summary>
        public Vector2 Size { get; private set; }


        public void Render() {
            // Drawing needs visibility, non-empty localized text and a font in the style; the
            // label is placed at GUIRect with the shared style.
            if(!Visible || string.IsNullOrEmpty(content.text.LocalizedValue) || style.font == null) {
                return;
            }

            GUI.Label(GUIRect, content.text.LocalizedValue, style);
        }
    }//class
}//namespace TeldeTix
