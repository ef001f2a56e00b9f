/*
 * Each method passes its arguments unchanged to the static Calc method of the same name and
 * returns that method's result, so rect.RectToGUI() and Calc.RectToGUI(rect) are the same call.
 * The only gain is call syntax on Rect and GUIStyle values. Any rounding, coordinate flipping or
 * font shrinking comes from Calc, not from this class.
 */
using UnityEngine;

namespace TeldeTix.Mobile
{
	/// <summary>
	/// The Calc helpers the graphs call as extension methods on Rect and GUIStyle.
	/// </summary>
	public static class CalcExtensions
	{
		public static Rect RectToGUI(this Rect screenRect)
		{
			return Calc.RectToGUI(screenRect);
		}

		public static Rect GUIToRect(this Rect screenRect)
		{
			return Calc.GUIToRect(screenRect);
		}

		public static bool RectsIntersectStrict(this Rect first, Rect second)
		{
			return Calc.RectsIntersectStrict(first, second);
		}

		public static Rect AlignRectInRect(this Rect moveThisRect, Rect referenceRect, Calc.Align theAlign, Vector2 alignMargin, bool guiRect)
		{
			return Calc.AlignRectInRect(moveThisRect, referenceRect, theAlign, alignMargin, guiRect);
		}

		public static Rect SizeRectInRect(this Rect referenceRect, float percentWidth, float percentHeight, Calc.Align theAlign, Vector2 alignMargin, float ratio, bool guiRect = false)
		{
			return Calc.SizeRectInRect(referenceRect, percentWidth, percentHeight, theAlign, alignMargin, ratio, guiRect);
		}

		/// <summary>
		/// actualFontSize gets whatever value Calc.CalcSize writes to its out parameter.
		/// </summary>
		public static Vector2 CalcSize(this GUIStyle style, string text, Vector2 sizeToFit, int originalFontSize, out int actualFontSize)
		{
			return Calc.CalcSize(style, text, sizeToFit, originalFontSize, out actualFontSize);
		}
	}
}
