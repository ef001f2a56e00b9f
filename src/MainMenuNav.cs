using UnityEngine;

using TeldeTix;
using TeldeTix.Mobile;

/// <summary>
/// This object handles navigation between MMPage objects.
/// </summary>
public class MainMenuNav
{
	/// <summary>
	/// Singleton; only the static instance exists.
	/// </summary>
	private MainMenuNav() {}
	public static MainMenuNav instance = new MainMenuNav();

	/// <summary>
	///  Public MMPage enum.
	/// </summary>
	public enum MMPage
	{
		Unknown,
		MainMenu,
		ChooseUser,
		AddUser,
		RemoveUser,
		SetPacer,
		MultiSession,
		SessionReview, // This is a container of sub-views. It should never be the main-MMPage-content-view.
		DetailedSingleSession,
		DetailedMultiSession,
		Environments,
		MiniGames,
		InnerTube,
		ParticleEditor,
		Relax,
		Resilience,
		Perform,
		Invalid = Unknown
	};

	/// <summary>
	/// This variable manages the background rendering of the user page options.
	/// </summary>
	public bool userThumbnails = false;

	/// <summary>
	/// This variable is for all user management pages: Should control background rendering for Environments invisibility.
	/// </summary>
	public bool userPage = false;

	/// <summary>
	/// This variable is for viewing the saved session more info page (PC&M graph pages).
	/// </summary>
	public bool moreInfoReviewPage = false;

	/// <summary>
	/// Caches the current <see cref="MMPageBase"/> so that we don't have to create a new one for each <see cref="Open"/>.
	/// </summary>
	MMPageBase currentPageObject = null;
	/// <summary>
	/// Gets the current page.
	/// </summary>
	/// <value>The current page.</value>
	MMPage currentPage = MMPage.Unknown;
	/// <summary>
	/// Gets a value indicating whether this <see cref="MainMenuNav"/> is enabled and accepting input.
	/// </summary>
	bool enabled = false;

	/// <summary>
	/// The main content rectangle last passed to <see cref="LayoutAll"/>.
	/// </summary>
	Rect mainContentRect = new Rect(0,0,0,0);
	/// <summary>
	/// The main background rectangle last passed to <see cref="LayoutAll"/>.
	/// </summary>
	Rect mainBgRect = new Rect(0,0,0,0);

	/// <summary>
	/// Gets a value indicating whether a user system message is being displayed.
	/// </summary>
	/// <value><c>true</c> if a message is displayed, <c>false</c> otherwise.</value>
	public bool IsDisplayingUserSystemMessage
	{
		get { return this.userSystemMessage != null; }
	}
	/// <summary>
	/// This is a flag to tell us if we are ready to receive the user system right events.
	/// </summary>
	bool subscribedToUserSystemEvents = false;
	/// <summary>
	/// The user system message that is being displayed.
	/// </summary>
	/// <value>The message or <c>null</c> if nothing is displayed.</value>
	GUIUtilities.DialogWindowResult<DialogWindow.ButtonType> userSystemMessage = null;

	/// <summary>
	/// Called after all other systems have been initialized.
	/// </summary>
	public void Init()
	{
		// We can get here if the first session is completed and user chooses to go "Track stats."
		if( Nav.instance.GetCurrentSection() == Nav.Section.ChooseUser )
			Open( MMPage.ChooseUser );
		
		// we can get here from the multiSession page itself.
		else if ( Nav.instance.GetCurrentSection() == Nav.Section.MultiSessionReview )
			Open( MMPage.MultiSession );

		// default page for other situations.
		else
			Open( MMPage.MainMenu );
	}

	/// <summary>
	/// Opens the specified <see cref="MMPage"/>.
	/// </summary>
	/// <param name="page">The page to open.</param>
	public void Open( MMPage page )
	{
		Debug.Log ("Open " + page);
		// update the current page and name
		currentPage = page;
		Debug.Log(currentPage);

		// Both flags are cleared first so that only the page being opened can set them again.
		userPage = false; // Reset both states triggered by MMPageSessionReview.
		moreInfoReviewPage = false;

		// update the current MMPageBase object
		MMComponentFactory.Instance.Page = currentPage;
		currentPageObject = MMComponentFactory.Instance.PageObject;

		switch ( currentPage )
		{
		case MMPage.Unknown:
			break;

		case MMPage.ChooseUser:
		case MMPage.AddUser:
		case MMPage.RemoveUser:
			// sets user data loaded to false as soon as they hit the user page!
			ActiveUser.instance.SetUserDataLoaded( false );
			userPage = true;
			break;

		case MMPage.Environments:
			userPage = false;
			break;

		case MMPage.DetailedSingleSession:
		case MMPage.DetailedMultiSession:
			moreInfoReviewPage = true;
			break;

		default:
			userPage = false;
			break;
		}

		// update the enabled state of the new page
		if ( this.currentPageObject != null )
		{
			// A new page inherits the nav's current enabled state rather than keeping its own.
			this.currentPageObject.Enabled = enabled;
		}

		MainMenuLayout.instance.SetNeedsLayout();
		// Lays out the new page with the rects remembered from the last LayoutAll; these are
		// zero-sized if LayoutAll has not yet been called.
		LayoutAll( mainContentRect, mainBgRect );
	}
	
	/// <summary>
	/// Called once per frame to set up per-frame state.
	/// </summary>
	public void PassUpdate()
	{
		// If the user has acknowledge a user system event, remove it.
		if ( this.userSystemMessage != null )
		{
			// The message stays while its value reads OK; any other value drops it.
			switch ( this.userSystemMessage.Value )
			{
			case DialogWindow.ButtonType.OK:
				break;

			default: // Close out the window.
				this.userSystemMessage = null;
				break;
			}
		}
		
		// SV Client measurement or messaging system for getting UI events from EEG/IU/third party clients, etc.
		// Subscribers are GUI or socket themed events that the Mobile GUI needs to be involved with.
		if ( subscribedToUserSystemEvents == false && SVClient.instance != null )
		{
			// Do this now, as its possible we might have been checking with no event subscribers/subscribed too early in init.
			SVClient.instance.UserSystemEventHandler += this.OnUserSystemEvent;
			subscribedToUserSystemEvents = true;
		}

		// Global control keys are skipped on user management pages.
		if ( !userPage ) { // control keys.
			GlobalKeyCheck.OnUpdateCheckKeys();
		}

		if ( this.currentPageObject != null )
		{
			this.currentPageObject.PassUpdate();
		}
	}

	/// <summary>
	/// Called from Unity OnGUI method.
	/// </summary>
	public void PassOnGUI()
	{
		if ( !userPage ) { // control keys.
			GlobalKeyCheck.OnGuiCheckKeys();
		}
		// make the current page render itself
		if ( this.currentPageObject != null )
		{
			this.currentPageObject.PassOnGUI();
		}
	}

	/// <summary>
	/// Layouts all of the elements of this nav.
	/// </summary>
	public void LayoutAll( Rect _mainContentRect, Rect _mainBgRect )
	{
		mainContentRect = _mainContentRect;
		mainBgRect = _mainBgRect;

		// make the current page reposition itself onscreen
		if ( this.currentPageObject != null )
		{
			this.currentPageObject.LayoutAll( mainContentRect, mainBgRect );
		}
	}
	
	/// <summary>
	/// Gets the current page.
	/// </summary>
	/// <returns>The current page.</returns>
	public MMPage GetCurrentPage()
	{
		return currentPage;
	}
	
	/// <summary>
	/// Refreshes the current page.
	/// </summary>
	public void RefreshCurrentPage()
	{
		if ( this.currentPageObject != null )
		{
			this.currentPageObject.Refresh();
		}
	}

	/// <summary>
	/// Gets or sets whether or not this nav is enabled.
	/// </summary>
	/// <value><c>true</c> if this nav is enabled, <c>false</c> otherwise.</value>
	public bool Enabled
	{
		get { return enabled; }
		set
		{
			// Only a real change is passed on to the current page.
			if ( enabled != value )
			{
				if ( this.currentPageObject != null )
				{
					this.currentPageObject.Enabled = value;
				}
				enabled = value;
			}
		}
	}

	/// <summary>
	/// Gets a value indicating whether the nav is ready for use. 
	/// This value should be true when ready, false otherwise.
	/// </summary>
	/// <value><c>true</c> if the nav is ready, <c>false</c> otherwise.</value>
	/// <remarks>Implementors of <see cref="MMPageBase"/> should override appropriately, especially pages with background processing.</remarks>
	public bool Ready
	{
		get
		{
			bool ret = true;
			if ( this.currentPageObject != null )
			{
				ret = this.currentPageObject.Ready;
			}
			return ret;
		}
	}

	/// <summary>
	/// This method is subscribed to <see cref="SVClient.UserSystemEventDelegate"/> events.
	/// </summary>
	/// <param name="briefDescription">The <see cref="SVClient.UserSystemEventDelegate.briefDescription"/> param for the event.</param>
	/// <param name="detailedDescription">The <see cref="SVClient.UserSystemEventDelegate.detailedDescription"/> param for the event.</param>
	void OnUserSystemEvent( string briefDescription, string detailedDescription )
	{
		// Non-empty strings mean there's a message that the GUI needs to acknowledge
		if ( briefDescription != "" && detailedDescription != "" )
		{
			// Close the last box in case it's still opn
			if ( userSystemMessage != null )
			{
				// A previous box whose value is OK is closed explicitly; in every case the old
				// reference is dropped before the new box replaces it.
				switch ( this.userSystemMessage.Value )
				{
				case DialogWindow.ButtonType.OK:
					userSystemMessage.Close();
					break;
				}
				userSystemMessage = null;
			}
			// Display it
			userSystemMessage = GUIUtilities.Instance.MessageBox( briefDescription, detailedDescription, DialogWindow.Type.OK, GUIUtilities.DialogWindowModalityClass.Low, false );
		}
	}
}
