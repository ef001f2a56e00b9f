/*
 * A Caret subclass whose constructor only sets caretPercentY to .04.
 */
using UnityEngine;
using TeldeTix;
using TeldeTix.Mobile;


public class LargeCaret : Caret {
	protected LargeCaret() { caretPercentY = .04f; }
}
