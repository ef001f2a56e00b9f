using UnityEngine;

namespace TeldeTix.Mobile {
	public partial class PushButton {
		/// <summary>
		/// Measures the title and the icon before it. A button that does not fit its content by
		/// width or height stays within the given size on that side, and its font shrinks until the
		/// title fits. Writes style.font and style.padding.left.
		/// </summary>
		private Vector2 InternalGetSizeThatFits(Vector2 size, out Vector2 iconSize, out float marginForNonMobile)
		{
			style.font = originalFont;
			style.padding.left = 0;
			Vector2 sizeToFit = new Vector2(autoFitsByWidth ? float.MaxValue : size.x, autoFitsByHeight ? 0f : size.y);
			int actualFontSize;
			Vector2 textSize = Calc.CalcSize(style, title.LocalizedValue, sizeToFit, fontSize, out actualFontSize);
			if(actualFontSize != fontSize)
			{
				style.font = Calc.DefaultFontProvider.GetFont(actualFontSize);
			}

			// The icon is as high as the text, keeping its aspect ratio.
			iconSize = new Vector2(0f, 0f);
			if(currentIcon != null && currentIcon.height > 0)
			{
				iconSize.y = textSize.y;
				iconSize.x = textSize.y * currentIcon.width / currentIcon.height;
			}

			// Mouse pointers need more room around the icon than fingers do.
			marginForNonMobile = Screen.Input.TouchSupported ? 0f : textSize.y;

			Vector2 result = new Vector2(iconSize.x + titleLeftPadding + textSize.x + marginForNonMobile, Mathf.Max(textSize.y, iconSize.y));
			if(!autoFitsByWidth)
				result.x = Mathf.Min(result.x, size.x);
			if(!autoFitsByHeight && size.y > 0)
				result.y = Mathf.Min(result.y, size.y);
			return result;
		}
	}
}
