/*
 * Wraps Unity screen and input values and scales sizes from a 1280x720, 220 DPI reference layout
 * to the current display, using 220 DPI when Unity reports a DPI of zero.
 */
using UnityEngine;

namespace TeldeTix
{
	public static class Screen
	{
		private const int DevelopmentDeviceDPI = 220;
		private const int DevelopmentDeviceResolutionWidth = 1280;
		private const int DevelopmentDeviceResolutionHeight = 720;

        public static int Width { get { return UnityEngine.Screen.width; } }
		public static int Height { get { return UnityEngine.Screen.height; } }
		
		// Lowercase width and height
		public static int width { get { return Width; } }
		public static int height { get { return Height; } }

		
		// Helpers
		public static float AspectRatio { get { return (float) Width / (float) Height; } }
		
		private static float DPIToUse {  get { return ((UnityEngine.Screen.dpi != 0) ? UnityEngine.Screen.dpi : DevelopmentDeviceDPI); } }
		
		public static int AdjustFontSize(int fontSize)
		{
			// At 220 DPI, size 14 gives 220 / 220 * 14 * 1.875 = 26.25, rounded to 26; a higher
			// DPI scales the result up proportionally.
			return Mathf.RoundToInt(DPIToUse / DevelopmentDeviceDPI * fontSize * 1.875f);
		}
		
		public static Rect TranslateRect(Rect rect)
		{
			// do nothing
			return rect;
		}
		
		// Screen dimensions
		public static float PixelsToMillimeters(float numPixels)
		{
			// Pixels divided by dots per inch give inches, and an inch is 25.4 millimetres.
			return (numPixels / DPIToUse) * 25.4f;
		}
		
		public static float MillimetersToPixels(float millis)
		{
			return (millis / 25.4f) * DPIToUse;
		}

		// Returns new pixel y location given that the layout was designed for 720p screens
		public static float ScalePixelsY(float y)
		{
			// Proportional to the 720-pixel reference height: y = 100 on a 1080-pixel-high screen
			// gives 150.
			return Mathf.Round(y * UnityEngine.Screen.height / DevelopmentDeviceResolutionHeight);
		}

		public static int ScalePixelsY(int y)
		{
			return (int) ScalePixelsY((float) y);
		}

		// Returns new pixel x location given that the layout was designed for 1280 pixel wide screens
		public static float ScalePixelsX(float x)
		{
			// Same scaling against the 1280-pixel reference width, so x = 640 on a 1920-pixel-wide
			// screen gives 960.
			return Mathf.Round(x * UnityEngine.Screen.width / DevelopmentDeviceResolutionWidth);
		}
		
		public static int ScalePixelsX(int x)
		{
			return (int) ScalePixelsX((float) x);
		}

		public static class GL
		{
			public static void LoadPixelMatrix()
			{
				// Invalidates Unity's cached GL state before loading a pixel-space projection.
				UnityEngine.GL.InvalidateState();
				UnityEngine.GL.LoadPixelMatrix();
			}
		}

		public static class GUI
		{
			public static void LoadPixelMatrix()
			{
			}
		}

		public static class Input
		{
			public static Vector2 MousePosition { get { return (Vector2) UnityEngine.Input.mousePosition; } }
			public static Vector2 mousePosition { get { return MousePosition; } }

			public static bool TouchSupported { get { return true; } }
			public static bool touchSupported { get { return TouchSupported; } }
		}
	}
}
