/*
 * Empty MonoBehaviour whose constructor, Start and Update do nothing.
 */
using UnityEngine;

public class UserManagement : MonoBehaviour
{
	#region Init
	
	public UserManagement() : base()
	{
	}
	
	#endregion

	#region MonoBehaviour

	private void Start()
	{
	}

	private void Update()
	{
	}

	#endregion
}
