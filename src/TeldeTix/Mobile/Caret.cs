/*
 * Sizes and places a small caret icon inside buttons, using four textures loaded once into a
 * shared instance that is created on first use. The caret height is a fixed fraction of the
 * standard layout height, and its width follows the texture's aspect ratio. The horizontal offsets
 * scale with the button width. GetTextLeft combines both so text can start just after the caret,
 * and DialogWindow uses it to widen buttons whose width comes from measured text.
 */
using UnityEngine;
using TeldeTix.Mobile;

namespace TeldeTix.Mobile
{
    public class Caret
    { 

        #region members
        private static Caret _instance;          //singleton instance

        protected GUIStyle caretStyle;			//caret style
        protected Texture2D caret;				//caret texture 
        protected Texture2D caretOver;			//hover caret texture
        protected Texture2D caretLeft;			//left facing caret texture
        protected Texture2D caretLeftOver;		//hover left facing caret texture

        protected Vector2 caretSize;					//caret visual size

        protected float caretPercentY = .013f;		    //caret % height regarding parent
        protected float caretPercentMarginX = .05f;    //caret % left margin regarding parent
        protected float caretTextMarginX = 9.0f;	//text x offset in pixels (caret width + this = text x offset)
        #endregion members

        #region constructor
        protected Caret() {
            caret = Resources.Load("Mobile/Textures/MMCaret") as Texture2D;
            caretOver = Resources.Load("Mobile/Textures/MMCaretOver") as Texture2D;
            caretLeft = Resources.Load("Mobile/Textures/MMCaretLeft") as Texture2D;
            caretLeftOver = Resources.Load("Mobile/Textures/MMCaretLeftOver") as Texture2D;

            caretStyle = new GUIStyle();

            LayoutAll();
     	}
        #endregion constructor

        #region LayoutAll
        public void LayoutAll()
    	{
            // Needs the caret texture loaded, because the width comes from its aspect ratio. For
            // example, a standard height of 1000 gives a height of 13, and a 20 by 40 texture then
            // gives a width of 6.5. Call this again if the standard height changes.
            float rectHeight = caretPercentY * WindowLayout.GetStandardHeight();
            float rectWidth = rectHeight * ((float)caret.width / caret.height);

            caretSize = new Vector2(rectWidth, rectHeight);
        }
        #endregion LayoutAll

    	public float GetCaretLeft(float buttonWidth) {
    		// Five percent of the button width: a 200-pixel button puts the caret 10 pixels in.
    		return (float)(buttonWidth * caretPercentMarginX);
    	}

    	public float GetTextLeft(float buttonWidth) {
    		// Caret offset plus caret width plus a fixed 9-pixel gap: 10 + 6.5 + 9 = 25.5.
    		return GetCaretLeft(buttonWidth) + caretSize.x + caretTextMarginX;
    	}

    	public GUIStyle GetStyle() {
    		return caretStyle;
    	}

    	#region get/set
    	public float GetCaretPercentY() {
    		return caretPercentY;
    	}

    	public float GetCaretPercentMarginX() {
    		return caretPercentMarginX;
    	}

    	public float GetCaretTextMarginX() {
    		return caretTextMarginX;
    	}

    	public Vector2 GetCaretSize() {
    		return caretSize;
    	}

    	public Texture2D GetTexture() {
    		return caret;
    	}

    	public Texture2D GetTextureOver() {
    		return caretOver;
    	}

    	public Texture2D GetTextureLeft() {
    		return caretLeft;
    	}

    	public Texture2D GetTextureLeftOver() {
    		return caretLeftOver;
    	}
    	#endregion get/set

    	//GetCaretRect
    	public Rect GetCaretRect(Rect buttonRect, float caretLeft) {
    		// Centers the caret vertically: with a button height of 50 and a caret height of 13,
    		// the caret sits 18.5 below the button's top.
    		return new Rect(buttonRect.x + caretLeft, buttonRect.y + (buttonRect.height - caretSize.y) / 2.0f,
    				caretSize.x, caretSize.y);
    	}

        #region singleton Instance property
        public static Caret instance
        {
            get
            {
                // Built on first access. The constructor is protected, so outside code gets the
                // caret only through this property.
                if (_instance == null)
                    _instance = new Caret();

                return _instance;
            }
        }
        #endregion singleton Instance property
    }
}
