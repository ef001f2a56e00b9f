using UnityEngine;

namespace TeldeTix.Mobile
{
	/// <summary>
	/// The layouts were designed for a 1280x720 window: the standard area is the largest area of
	/// that aspect ratio inside the window, and the extra is what is left over beside it.
	/// </summary>
	public static class WindowLayout
	{
		private const float StandardAspectRatio = 1280f / 720f;

		private static int standardWidth;
		private static int standardHeight;

		static WindowLayout()
		{
			OnWindowResize();
		}

		public static void OnWindowResize()
		{
			standardWidth = Screen.Width;
			standardHeight = Screen.Height;
			if (Screen.AspectRatio > StandardAspectRatio)
				standardWidth = Mathf.RoundToInt(standardHeight * StandardAspectRatio);
			else
				standardHeight = Mathf.RoundToInt(standardWidth / StandardAspectRatio);
		}

		public static int GetStandardWidth() { return standardWidth; }
		public static int GetStandardHeight() { return standardHeight; }
		public static int GetExtraWidth() { return Screen.Width - standardWidth; }
		public static int GetExtraHeight() { return Screen.Height - standardHeight; }

		public static float GetScrollbarWidth()
		{
			return GUI.skin.verticalScrollbar.fixedWidth;
		}
	}
}
