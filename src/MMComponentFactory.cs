/*
 * Maps each main-menu page value to a page object and owns the single live page. Assigning Page
 * cleans up the previous object before creating and initialising the new one, and Invalid leaves
 * no page at all. Subclasses supply the navigation bars, backgrounds and base color, and the
 * shared factory is created lazily on first access to Instance.
 */
using System;

using UnityEngine;

using TeldeTix.Mobile;
using TeldeTix.Project;

public abstract class MMComponentFactory {
	protected MainMenuNav.MMPage currentPage;
	protected MMPageBase currentPageObject;

    public virtual MainMenuNav.MMPage Page {
		get { return currentPage; }
		set {
			// The value is stored before the old object is cleaned up, and there is no equality
			// check, so assigning the current page again still tears down and rebuilds its object.
			currentPage = value;
			if(currentPageObject != null) {
				currentPageObject.CleanupPage();
				currentPageObject = null;
			}
			if(currentPage != MainMenuNav.MMPage.Invalid) {
				currentPageObject = CreatePage(currentPage);
				// A page value with no case in CreatePage yields null, which leaves PageObject
				// null and skips InitPage.
				if(currentPageObject != null)
					currentPageObject.InitPage(currentPage);
			}
		}
	}

	public MMPageBase PageObject {
		get { return currentPageObject; }
	}

	protected virtual MMPageBase CreatePage(MainMenuNav.MMPage page) {
		MMPageBase result = null;
		switch(page) {
			// These three values share one page type; InitPage receives the specific value.
			case MainMenuNav.MMPage.ChooseUser:
			case MainMenuNav.MMPage.AddUser:
			case MainMenuNav.MMPage.RemoveUser:
				result = new MMPageChooseUser();
				break;
			case MainMenuNav.MMPage.MainMenu:
				result = new MMPageMainMenu();
				break;
			case MainMenuNav.MMPage.SetPacer:
				result = new MMPageSetPacer();
				break;
			case MainMenuNav.MMPage.SessionReview:
				result = new MMPageSessionReview();
				break;
			case MainMenuNav.MMPage.MultiSession:
				result = new MMPageMultiSession();
				break;
			case MainMenuNav.MMPage.DetailedSingleSession:
				result = new MMPageDetailedSingleSession();
				break;
			case MainMenuNav.MMPage.DetailedMultiSession:
				result = new MMPageDetailedMultiSession();
				break;
			case MainMenuNav.MMPage.Environments:
				result = new MMPageEnvironments();
				break;
			case MainMenuNav.MMPage.MiniGames:
				result = new MMPageMiniGames();
				break;
			case MainMenuNav.MMPage.InnerTube:
				result = new MMPageInnerTube();
				break;
            case MainMenuNav.MMPage.ParticleEditor:
                result = new MMPageParticleEditor();
                break;
		}
		return result;
	}

	protected static MMComponentFactory instance;
	public static MMComponentFactory Instance {
		get {
			if(instance == null) {
				// Every version branch creates the same default factory, and the setter is empty,
				// so the instance can only be replaced through the protected field.
				switch(Config.CurrentVersion.Value) {
					case TeldeTix.Project.Version.Clinical:
						instance = new MMDefaultComponentFactory();
						break;
					case TeldeTix.Project.Version.Consumer:
						instance = new MMDefaultComponentFactory();
						break;
					default:
						instance = new MMDefaultComponentFactory();
						break;
				}
			}
			return instance;
		}
		private set {
		}
	}

	public abstract MMTextGUIElement NavigationBar { get; }
	public abstract TeldeTix.Mobile.GUIElement ExternalNavigationBar { get; }
	public abstract void DismissExternalNavigationBar();
	public abstract TeldeTix.Mobile.GUIElement Background { get; }
	public abstract TeldeTix.Mobile.GUIElement PageBackground { get; }
	public abstract Color BaseColor { get; }
}
