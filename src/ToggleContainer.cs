/*
 * Keeps a vertical stack of toggle buttons in which at most one stays on, like a radio group.
 * AddItem builds each button and switches the first one on, RenderGUI draws every button and
 * reacts to the state changes it reports, and TogglePressed switches off every button other than
 * the one at activeButtonIndex. Layout has to be called to place the buttons, since nothing else
 * sets their frames.
 */
using System.Collections.Generic;
using UnityEngine;
using TeldeTix.Mobile;

public class ToggleContainer
{
	#region Members
	
	private List<ToggleButton> buttons = new List<ToggleButton>();	
	/// <summary>
	/// Stays -1 until the first AddItem, which sets it to 0.
	/// </summary>
	private System.Int32 activeButtonIndex = -1;
	private Vector2 containerPos = new Vector2();
	private Vector2 buttonsSize = new Vector2();

	#endregion


	#region Init

	public ToggleContainer()
	{
	}

	#endregion

	#region Public

	public System.Int32 ActiveButtonIndex
	{
		get
		{
			return this.activeButtonIndex;
		}

		set
		{
			// Only the upper bound is clamped: on an empty list the value becomes -1, and any
			// negative value matches no button, so TogglePressed then turns every button off.
			if( value >= this.buttons.Count )
			{
				value = ( this.buttons.Count - 1 );
			}

			if( this.activeButtonIndex != value )
			{
				this.activeButtonIndex = value;

				this.TogglePressed( true );
			}
		}
	}

	public void AddItem( System.String buttonTitle )
	{
		ToggleButton newButton = new ToggleButton( false );

		newButton.Title = buttonTitle;
		newButton.ButtonKind = ToggleButton.Kind.Bulb;
		newButton.AutoFitsByWidth = true;
		newButton.AutoFitsByHeight = true;
		newButton.ToggleChangesBackground = true;

		if( this.activeButtonIndex < 0 )
		{
			newButton.ToggleState = ToggleButton.ToggleStateType.On;
			this.activeButtonIndex = 0;
		}

		this.buttons.Add( newButton );
	}

	public void RenderGUI()
	{
		for( System.Int32 i = 0; i < this.buttons.Count; ++i )
		{
			this.buttons[i].OnGUI();

			ToggleButton.ToggleStateType state = this.buttons[i].ToggleState;

			if( state == ToggleButton.ToggleStateType.FromOffToOn )
			{
				this.activeButtonIndex = i;
				// The clicked button already reports itself as turning on, so only the others need
				// switching off.
				this.TogglePressed();
			}

			if( state == ToggleButton.ToggleStateType.FromOnToOff )
			{
				if( this.activeButtonIndex == i )
				{
					// Turning off the active button forces it back on, so clicking cannot leave
					// the group empty.
					this.TogglePressed( true );
				}
			}
		}
	}

	public void Layout( Vector2 position, Vector2 buttonSize )
	{
		System.Single currentY = 0.0f;

		for( System.Int32 i = 0; i < this.buttons.Count; ++i )
		{
			// Buttons are stacked with no gap: with size (120, 30) at (10, 50), the frames start
			// at y 50, 80, 110.
			this.buttons[i].Frame = new Rect( position.x, position.y + currentY, buttonSize.x, buttonSize.y );
			currentY += buttonSize.y;
		}
	}

	public System.Int32 ItemCount()
	{
		return this.buttons.Count;
	}

	#endregion

	#region Helpers
	
	private void TogglePressed( System.Boolean activateToggle = false )
	{
		for( System.Int32 i = 0; i < this.buttons.Count; ++i )
		{				
			if( this.activeButtonIndex != i )
			{
				this.buttons[i].ToggleState = ToggleButton.ToggleStateType.Off;
			}
			else
			{
				if( activateToggle == true )
				{
					this.buttons[i].ToggleState = ToggleButton.ToggleStateType.On;
				}
			}
		}
	}
	
	#endregion
}
