/*
 * Implementers perform their key loading when LoadKey is called.
 */
using UnityEngine;

public interface XLocalize {

	void LoadKey();
}
