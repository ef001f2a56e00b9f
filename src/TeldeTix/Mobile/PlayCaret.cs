/*
 * Lazily creates one shared `Caret` using `play_btn` for the normal textures and `play_btn_active`
 * for the hover textures on both sides, with `caretPercentY` 0.04 and `LayoutAll` in the
 * constructor.
 */
using UnityEngine;


namespace TeldeTix.Mobile
{
	public class PlayCaret : Caret {
		private static PlayCaret _instance;
		
		private PlayCaret() {
			caretPercentY = 0.04f;

			caret = Resources.Load<Texture2D>("Mobile/Textures/play_btn");
			caretOver = Resources.Load<Texture2D>("Mobile/Textures/play_btn_active");
			
			caretLeft = Resources.Load<Texture2D>("Mobile/Textures/play_btn");
			caretLeftOver = Resources.Load<Texture2D>("Mobile/Textures/play_btn_active");
			
			LayoutAll ();
		}
		
		public static Caret instance {
			get {
				if (_instance == null) {
					_instance = new PlayCaret();
				}
				return _instance;
			}
		}
	   }
}
