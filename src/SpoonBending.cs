using UnityEngine;

/// <summary>
/// Has no behaviour; the spoon field is never assigned.
/// </summary>
public class SpoonBending : MonoBehaviour 
{
	#region Private Data
	private Object spoon;
	#endregion

	// Use this for initialization
	void Start () 
	{	
	}
	
	// Update is called once per frame
	void Update () 
	{	
	}
}
