/*
 * Base for main-menu pages that defers layout to the next GUI pass. LayoutAll stores the content
 * and background rects and sets guiNeedsLayout. PassOnGUI then runs LayoutGUI, which calls the
 * subclass LayoutPage, before it draws through PassOnGUIPage.
 */
using UnityEngine;

public abstract class MMPageBase
{
	protected MMPageBase()
	{
	}

	public virtual void InitPage(MainMenuNav.MMPage page)
	{
	}

	public virtual void CleanupPage()
	{
	}
	
	public virtual void PassUpdate()
	{
	}

	public abstract void LayoutPage();
	public abstract void PassOnGUIPage();
	public virtual void Refresh()
	{

	}

	public void LayoutAll(Rect _mainContentRect, Rect _mainBackgroundRect)
	{
		mainContentRect = _mainContentRect;
		mainBackgroundRect = _mainBackgroundRect;
		
		guiNeedsLayout = true;
	}

	private void LayoutGUIAll()
	{
	}

	public void LayoutGUIPostPage()
	{
	}
	
	public void LayoutGUI()
	{
		LayoutGUIAll();

		LayoutPage();

		LayoutGUIPostPage();
	}
	
	public void PassOnGUI()
	{
		if(guiNeedsLayout)
		{
			LayoutGUI();
			// Clearing the flag after LayoutGUI gives one layout per LayoutAll call, however many
			// passes follow.
			guiNeedsLayout = false;
		}

		PassOnGUIPage();
	}

	public virtual bool Enabled
	{
		get{
			return enabled;
		}
		set{
			enabled = value;
		}
	}

	public virtual bool Ready
	{
		get{
			return true;
		}
	}

	public virtual bool UserInputLocked
	{
		get {
			return false;
		}
	}

	protected bool guiNeedsLayout = false;
	
	protected Rect mainContentRect = new Rect(0, 0, 0, 0);
	protected Rect mainBackgroundRect = new Rect(0, 0, 0, 0);
	protected bool enabled = false;
}
