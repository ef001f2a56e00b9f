using UnityEngine;

/// <summary>
/// The mouse cursor the menus show: the arrow, or the hand while the pointer is over something
/// that can be clicked. Tool tips are placed from its size and active point.
/// </summary>
public class Cursor
{
	public enum TypeEnum
	{
		Default,
		Hand
	}

	public static readonly Cursor Instance = new Cursor();

	private Cursor()
	{
	}

	public TypeEnum CurrentType { get; set; }

	/// <summary>
	/// The size of the cursor image in pixels.
	/// </summary>
	public Vector2 Size
	{
		get { return new Vector2(32, 32); }
	}

	/// <summary>
	/// Where the point that clicks lies in the cursor image: its top left corner.
	/// </summary>
	public Vector2 ActivePointOffset
	{
		get { return Vector2.zero; }
	}
}
