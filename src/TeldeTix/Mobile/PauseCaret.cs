/*
 * Lazily creates one shared `Caret` whose normal, hover and left-side textures all load
 * `pause_btn`, with `caretPercentY` 0.04 and `LayoutAll` called in the constructor.
 */
using UnityEngine;


namespace TeldeTix.Mobile
{
	public class PauseCaret : Caret {
		private static PauseCaret _instance;
		
		private PauseCaret() {
			caretPercentY = 0.04f;

			caret = Resources.Load<Texture2D>("Mobile/Textures/pause_btn");
			caretOver = Resources.Load<Texture2D>("Mobile/Textures/pause_btn");
			
			caretLeft = Resources.Load<Texture2D>("Mobile/Textures/pause_btn");
			caretLeftOver = Resources.Load<Texture2D>("Mobile/Textures/pause_btn");
			
			LayoutAll ();
		}
		
		public static Caret instance {
			get {
				if (_instance == null) {
					_instance = new PauseCaret();
				}
				return _instance;
			}
		}
	   }
}
