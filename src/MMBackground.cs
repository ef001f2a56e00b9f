/*
 * Draws a texture loaded by resource path across the element's bounds, either stretched or, when
 * aspect is kept, scaled and cropped, and accepts whatever size it is offered.
 */
using UnityEngine;

using TeldeTix.Mobile;

public class MMBackground : GUIElement {
	protected Texture backgroundImage;
	protected ScaleMode scaleMode;
	protected bool alphaBlend = true;

	public MMBackground() {
	}

	public MMBackground(string imagePath, bool keepAspect, bool _alphaBlend) : this(imagePath, keepAspect) {
		alphaBlend = _alphaBlend;
	}

	public MMBackground(string imagePath, bool keepAspect) : this(imagePath) {
		if(keepAspect) {
			scaleMode = ScaleMode.ScaleAndCrop;
		}
	}

	public MMBackground(string imagePath) {
		backgroundImage = (Texture)ResourceLoader.Instance.Get(imagePath);
	}

	protected override void PassOnGUI() {
		if(backgroundImage != null) {
			// Nothing is drawn when the lookup returned null or the parameterless constructor was
			// used; without keepAspect the scale mode keeps its enum default, StretchToFill.
			GUI.DrawTexture(bounds, backgroundImage, scaleMode, alphaBlend);
		}
	}

	public override Vector2 GetSizeThatFits(Vector2 size) {
		return size;
	}

	protected override void Layout() {
	}
}
