/*
 * Provides one shared Caret that uses the stop button textures for both its normal and left
 * variants. The constructor is private, so the instance exists only once; it is created and laid
 * out on first access.
 */
using UnityEngine;

namespace TeldeTix.Mobile
{
  public class StopCaret : Caret
  {
    #region static members and singleton

    private static StopCaret _instance = null;

    private StopCaret()
    {
      caretPercentY = 0.04f;

      caret =
        Resources.Load<Texture2D>("Mobile/Textures/stop_btn");
      caretOver =
        Resources.Load<Texture2D>("Mobile/Textures/stop_btn_active");
      caretLeft =
        Resources.Load<Texture2D>("Mobile/Textures/stop_btn");
      caretLeftOver =
        Resources.Load<Texture2D>("Mobile/Textures/stop_btn_active");

      LayoutAll();
    }

    public static Caret instance
    {
      get {
        if (_instance == null) {
          _instance = new StopCaret();
        }
        return _instance;
      }
    }

    #endregion

  }
}
