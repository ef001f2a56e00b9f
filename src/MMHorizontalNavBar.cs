/*
 * Lays out a row of PushButtons built from a title array and reports clicks to subclasses. The
 * title constructor creates one button per title with a black background and caret icons, and it
 * creates two width arrays indexed like buttons, where -1 means no fixed width. Layout sizes
 * fixed-width buttons first and gives the others the widest size they ask for within an even
 * share. It then places the visible buttons left to right, right-aligned when fillFrame is set and
 * centered otherwise. PassOnGUI draws the buttons and passes an Active result to OnButtonClicked.
 */
using System.Collections.Generic;
using UnityEngine;
using TeldeTix.Mobile;
using GUIElement = TeldeTix.Mobile.GUIElement;

public class MMHorizontalNavBar : GUIElement
{
	/// <summary>
	/// The icons load here because the title constructor chains this() before calling SetButtonUp.
	/// </summary>
	public MMHorizontalNavBar() 
	{
		layoutChangesBounds = true;

        buttonIcon = (Texture)Resources.Load("Mobile/Textures/MMCaret");
        buttonIconHover = (Texture)Resources.Load("Mobile/Textures/MMCaretOver");
    }

	
    /// <summary>
    /// A subclass may set a positive buttonsDesiredWidth entry after this runs, which fixes that
    /// button's width.
    /// </summary>
    public MMHorizontalNavBar(string[] buttonTitles, bool _useButtonIcon = true)
	: this()
	{
        useButtonIcon = _useButtonIcon;
		buttonsDesiredWidth = new float[buttonTitles.Length];
		buttonsActualWidth = new float[buttonTitles.Length];
		for(int i = 0; i < buttonTitles.Length; ++i)
		{
			PushButton newButton = new PushButton();
			newButton.Title = buttonTitles[i];
			SetButtonUp(newButton);
			buttons.Add(newButton);
			buttonsDesiredWidth[i] = -1;
		}
	}

	public virtual void Dismiss()
    {
	}

	/// <summary>
	/// Reads useButtonIcon and the icon textures, so it needs both constructors to have set them.
	/// </summary>
	protected void SetButtonUp(PushButton button)
	{
		button.Background = PushButton.BackgroundType.Black;
		if (useButtonIcon)
		{
            button.Icon = buttonIcon;
			button.IconHover = buttonIconHover;
		}
	}

	public override Vector2 GetSizeThatFits(Vector2 size)
	{
		return size;
	}

	

	/// <summary>
	/// Works in three passes over the visible buttons: fit the fixed-width ones, find the largest
	/// free size, then place them all. bounds ends up as the rect the row actually uses.
	/// </summary>
	protected override void Layout()
	{
        bounds = frame;
		bounds.x = 0;
		bounds.y = 0;

		float targetCount = (float)buttons.Count;
		
		float buttonsVisible = 0;

		float desiredW = 0;
		for(int i = 0; i < buttons.Count; ++i)
		{
			if(buttons[i].Visible)
			{
				++buttonsVisible;
				// A fixed-width button fits to its desired width, its fitted width goes into
				// buttonsActualWidth, and desiredW sums those widths.
				if(buttonsDesiredWidth[i] > 0)
				{
					// we feel the size specified, let's just ask
					buttons[i].AutoFitsByWidth = false;
					buttons[i].AutoFitsByHeight = fillFrame;
					Vector2 sizeActual = buttons[i].GetSizeThatFits(new Vector2(buttonsDesiredWidth[i], bounds.height));
					buttonsActualWidth[i] = sizeActual.x;
					desiredW += buttonsActualWidth[i];
				}
			}
		}


		// So left we have is for these other buttons, let divide it evenly    
		if(buttonsVisible > 0)
		{

			// pixel perfect
            float widthPerButton = Mathf.Floor((bounds.width - (desiredW) - buttonSpacing * (targetCount-1)) / (targetCount));
			Vector2 largestSize = new Vector2(0,0);

			Vector2 maxSize = new Vector2(widthPerButton, bounds.height);
			int i = 0;
			for(i = 0; i < buttons.Count; ++i)
			{
				if(buttons[i].Visible)
				{
					buttons[i].AutoFitsByWidth = fillFrame;
					buttons[i].AutoFitsByHeight = fillFrame;
					// Only buttons without a fixed width feed largestSize, and its height becomes
					// the row height for every button.
					if(buttonsDesiredWidth[i] <= 0)
					{
						Vector2 size = buttons[i].GetSizeThatFits(maxSize);
						if(buttonsDesiredWidth[i] > 0)
						{
							// we feel the size specified, let's just ask
							buttonsActualWidth[i] = size.x;
						}
						if(size.x > largestSize.x)
						{
							largestSize.x = size.x;
						}
						if(size.y > largestSize.y)
						{
							largestSize.y = size.y;
						}
					}
				}
			}

			// pixel perfect
            largestSize.x = Mathf.Floor(largestSize.x);
			// Fixed buttons count at their actual width and the others at the shared largest
			// width, plus one spacing between each pair of visible buttons.
			float totalWidthNeeded = 0;
			for(i = 0; i < buttons.Count; ++i)
			{
				if(buttons[i].Visible)
				{
					if(buttonsDesiredWidth[i] > 0)
					{
						totalWidthNeeded += buttonsActualWidth[i];
					}
					else
					{
						totalWidthNeeded += largestSize.x;
					}
				}
			}
			totalWidthNeeded += (buttonsVisible-1) * buttonSpacing;


			// pixel perfect
			float x = 0;
			float y = 0;


			// Example: frame width 1000, six buttons, two visible, with a fixed button fitting to
			// 320. widthPerButton is floor((1000-320-5)/6) = 112. If the free button fits to 90,
			// the total is 320+90+1 = 411 and x is 589, so the buttons sit at 589 and 910.
			if(fillFrame)
			{
                x = Mathf.Floor(bounds.x + bounds.width - totalWidthNeeded);
				y = bounds.y  + bounds.height - largestSize.y;
				
				bounds.width = totalWidthNeeded;
			}
			else
			{
				// When centered, the row height also shrinks to the tallest free button.
				x = Mathf.Floor(bounds.x + bounds.width / 2.0f - totalWidthNeeded / 2.0f);
				y = bounds.y  + bounds.height / 2.0f - largestSize.y / 2.0f;
				
				bounds.width = totalWidthNeeded;
				bounds.height = largestSize.y;
			}
			bounds.x = x;
			bounds.y = y;
			
			float chosenWidth = 0;
			for(i = 0; i < buttons.Count; ++i)
			{
				if(buttons[i].Visible)
				{

					chosenWidth = buttonsDesiredWidth[i] > 0 ? buttonsActualWidth[i] : largestSize.x;
					if(!fillFrame)
					{
						buttons[i].AutoFitsByWidth = true;
						buttons[i].AutoFitsByHeight = true;
					}
					buttons[i].Frame = new Rect(x, y, chosenWidth, largestSize.y);
					x += chosenWidth + buttonSpacing;
				}
			}
		}
		else
		{
			// With no visible buttons the bar takes no space.
			bounds.width = 0;
			bounds.height = 0;
		}
	}

	
    /// <summary>
    /// The loop does not check Visible; it records the index of a button that reports Active and
    /// then passes that index on.
    /// </summary>
    protected override void PassOnGUI()
    {
        for (int i = 0; i < buttons.Count; ++i)
        {
            if (buttons[i].OnGUI() == State.Active)
            {
				lastClickedButtonIndex = i;
                OnButtonClicked(i);
            }
        }
    }
    protected virtual void OnButtonClicked(int buttonIndex)
    {
	}
	
	public int LastClickedButtonIndex
	{
		get { return lastClickedButtonIndex; }
		private set {  }
	}
	
	
	/// <summary>
	/// Becoming visible after being hidden resets LastClickedButtonIndex to -1, so an earlier click
	/// is not reported again.
	/// </summary>
	public override bool Visible
	{
		get
		{
			return base.Visible;
		}
		set
		{
			bool wasVisible = base.Visible;
			base.Visible = value;
			if((!wasVisible) && (visible))
			{
				lastClickedButtonIndex = -1;
			}
		}
	}
	
	/// <summary>
	/// Only a real change flags a new layout.
	/// </summary>
	public float ButtonSpacing
	{
		get{
			return buttonSpacing;
		}
		set{
			if(!Mathf.Approximately(buttonSpacing, value))
			{
				buttonSpacing = value;
				needsLayout = true;
			}
		}
	}

	/// <summary>
	/// Moves the frame and shifts each button by the same offset without a new layout.
	/// </summary>
	public Vector2 Position
	{
		get{
			return new Vector2(frame.x, frame.y);
		}
		set{
			float xDiff = value.x - frame.x;
			float yDiff = value.y - frame.y;
			frame.y += yDiff;
			frame.x += xDiff;
			Vector2 tempPosition = new Vector2(0, 0);
			for(int i = 0; i < buttons.Count; ++i)
			{
				tempPosition = buttons[i].Position;
				tempPosition.x += xDiff;
				tempPosition.y += yDiff;
				buttons[i].Position = tempPosition;
			}
		}
	}
	
    /// <summary>
    /// A change is copied to every button; if the value is unchanged, the loop is skipped.
    /// </summary>
    public override bool AcceptsUserInput { 
        get { 
            return base.AcceptsUserInput;
        } 
        set { 
            bool oldValue = base.AcceptsUserInput;
            base.AcceptsUserInput = value; 
            if (base.AcceptsUserInput != oldValue)
            {
                for (int i = 0; i < buttons.Count; ++i)
                {
                    buttons[i].AcceptsUserInput = base.AcceptsUserInput;
                }
            }
        } 
    }

    public override bool HasContent
    {
        get
        {
            for (int i = 0; i < buttons.Count; ++i)
            {
                if (buttons[i].Visible)
                {
                    return true;
                }
            }
            return false;
        }
    }


	protected Texture buttonIcon;
	protected Texture buttonIconHover;

	protected float[] buttonsDesiredWidth;
	protected float[] buttonsActualWidth;
    protected List<PushButton> buttons = new List<PushButton>();
	protected int lastClickedButtonIndex = -1;
    protected float buttonSpacing = 1;
    protected bool useButtonIcon = true;
	/// <summary>
	/// True right-aligns the row and keeps the frame height; false centers it and shrinks it to the
	/// content.
	/// </summary>
	protected bool fillFrame = true;
}
