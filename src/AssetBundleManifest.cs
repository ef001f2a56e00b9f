/*
 * Holds the asset name list read from each bundle's manifest object.
 */
using UnityEngine;

public class AssetBundleManifest : MonoBehaviour 
{
	public string[] entries;
}
