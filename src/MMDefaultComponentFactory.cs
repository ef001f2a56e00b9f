/*
 * Supplies the main-menu factory's concrete pieces: a vertical navigation bar, a horizontal bar, a
 * background, a page background and a base color. Each element is built on the first read of its
 * property and reused after that. The vertical bar maps button indices onto its ButtonEnum order,
 * and a click opens a main-menu page or a navigation section, or calls GlobalKeyCheck. The
 * horizontal bar's difficulty button opens a modal prompt. Its OnGUI pass polls that prompt,
 * writes the chosen level to ActiveUser, forwards it to SVClient when connected and retitles the
 * button. Dismissing the horizontal bar through the factory also closes an open prompt.
 */
using System;
using UnityEngine;

using TeldeTix.Mobile;
using GUIElement = TeldeTix.Mobile.GUIElement;
using Screen = TeldeTix.Screen;
using Project = TeldeTix.Project;


public class MMDefaultComponentFactory : MMComponentFactory
{
	protected class MMDefaultVerticalNavBar : MMVerticalNavBar
	{
		/// <summary>
		/// Values are button indices and must follow the order of buttonTitles: ExportMultisession
		/// is 0, GraphTraining is 9, and Count (10) equals the number of titles.
		/// </summary>
		public enum ButtonEnum
		{
			ExportMultisession = 0,
			ClinicalControlPanel,
			ChangeUser,
			SetPacer,
			GoToCoach,

			Community,
			Help,

			ReviewSession,
			MainMenu,
			GraphTraining,
			
			Count
		};

		/// <summary>
		/// The base constructor builds one button per entry in buttonTitles, and the loop then sets
		/// active to false on each of them.
		/// </summary>
		public MMDefaultVerticalNavBar()
		: base(buttonTitles)
		{
			for(int i = 0; i < buttons.Count; ++i)
			{
				buttons[i].active = false;
			}
			buttons[(int)ButtonEnum.ReviewSession].active = false;

			background = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/MMTopLeftBackground2");
		}

		/// <summary>
		/// Static so it can be passed to the base constructor call; entry i labels the button whose
		/// ButtonEnum value is i.
		/// </summary>
		protected static readonly string[] buttonTitles = new string[]
		{
			"export all sessions to Excel CSV",
			"clinical control panel",
			"change user",
			"change breath pacer",
			"repeat orientation",
			
			"community",
			"intro to heart rate",

			"progress review",
			"main menu",
			"graph training"
		};

		/// <summary>
		/// The index is cast straight to ButtonEnum, so the mapping depends on the title order;
		/// Help opens the same Coach section as GoToCoach.
		/// </summary>
		protected override void OnButtonClicked(int buttonIndex)
		{
			ButtonEnum bEnum = (ButtonEnum)buttonIndex;
			switch(bEnum)
			{
				case ButtonEnum.ChangeUser:
					MainMenuNav.instance.Open(MainMenuNav.MMPage.ChooseUser);
					break;

				case ButtonEnum.GoToCoach:
					Nav.instance.OpenSection(Nav.Section.Coach);
					break;

				case ButtonEnum.Community:
					break;

				case ButtonEnum.Help:
					Nav.instance.OpenSection(Nav.Section.Coach);
					break;

				case ButtonEnum.ReviewSession:
					MainMenuNav.instance.Open(MainMenuNav.MMPage.MultiSession);
					break;

				case ButtonEnum.SetPacer:
					MainMenuNav.instance.Open(MainMenuNav.MMPage.SetPacer);
					break;

				case ButtonEnum.MainMenu:
					MainMenuNav.instance.Open(MainMenuNav.MMPage.MainMenu);
					break;

				// Only sets the static GlobalKeyCheck.Visible flag; no page or section is opened
				// here.
				case ButtonEnum.ClinicalControlPanel:
					GlobalKeyCheck.Visible = true;
					break;
				
				case ButtonEnum.ExportMultisession:
					GlobalKeyCheck.ExportMultisession();
					break;
				
				case ButtonEnum.GraphTraining:
					Nav.instance.OpenSection(Nav.Section.GraphTraining);
					break;
			}
		}

		protected override void PassOnGUI()
		{
			base.PassOnGUI();
		}
	}
	
	protected class MMDefaultHorizontalNavBar : MMHorizontalNavBar
    {
        /// <summary>
        /// Open difficulty prompt, or null when none is shown; its Value is polled on each OnGUI
        /// pass, and a non-negative value is taken as the chosen button index.
        /// </summary>
        private TeldeTix.Mobile.GUIUtilities.DialogWindowResult<int> smoothnessDifficultiesDlg;
		/// <summary>
		/// Level last written into the SmoothnessDifficulty title; starting at Count, which is no
		/// real level, makes the first guarded OnGUI pass see a difference and refresh the title.
		/// </summary>
		private ActiveUser.DifficultyLevel lastDifficultyLevel = ActiveUser.DifficultyLevel.Count;
        /// <summary>
        /// Indices into buttons in buttonTitles order, Purchase 0 through Quit 5.
        /// </summary>
        public enum ButtonEnum
        {
            Purchase = 0,
            AboutEase,
            Forum,
            Help,
			SmoothnessDifficulty,
			Quit,
            Count
        };

        /// <summary>
        /// Passing true turns on the caret icons; every button is hidden and then only
        /// SmoothnessDifficulty and Quit are shown, so Layout places just these two.
        /// </summary>
        public MMDefaultHorizontalNavBar() : base(buttonTitles, true)
        {
            for (int i = 0; i < buttons.Count; ++i)
            {
                buttons[i].Visible = false;
            }
            buttons[(int)ButtonEnum.SmoothnessDifficulty].Visible = true;
			
			// Hack since the width is not given by buttonsData anymore.
			buttonsDesiredWidth[(int)ButtonEnum.SmoothnessDifficulty] = Screen.ScalePixelsX(320);
			buttons[(int)ButtonEnum.Quit].Visible = true;

			// Without an ActiveUser the static placeholder title stays until
			// SmoothnessDifficultiesDialogOnGUI finds a user.
			if(ActiveUser.instance != null)
			{
				buttons[(int)ButtonEnum.SmoothnessDifficulty].Title = TeldeTix.Project.Config.Current.SmoothnessWordingCapitalized.ToLower() + " difficulty: " + ActiveUser.instance.CurrentDifficultyLevelString;
				needsLayout = true;
			}
		}

		/// <summary>
		/// Static for the base constructor call; the "smoothness difficulty" entry is replaced at
		/// runtime by the user's current level.
		/// </summary>
		protected static readonly string[] buttonTitles = new string[]
		{
			"purchase", "about ease", "forum", "user guide", "smoothness difficulty", "quit"
		};

        /// <summary>
        /// Buttons are drawn first, so a click handled in base this frame can create the prompt
        /// before it is polled.
        /// </summary>
        protected override void PassOnGUI()
        {
            base.PassOnGUI();

            SmoothnessDifficultiesDialogOnGUI();
        }

        /// <summary>
        /// Quit closes the SVClient connection.
        /// </summary>
        protected override void OnButtonClicked(int buttonIndex)
        {
            ButtonEnum bEnum = (ButtonEnum)buttonIndex;
            switch (bEnum)
            {
                case ButtonEnum.Purchase:
                    break;

                case ButtonEnum.AboutEase:
                    break;

                case ButtonEnum.Help:
                    break;

                case ButtonEnum.Forum:
                    break;

                case ButtonEnum.SmoothnessDifficulty:
                    ShowSmoothnessDifficultiesDialog();
                    break;

                case ButtonEnum.Quit:
					SVClient.instance.Close();
                    break;
            }
        }

		/// <summary>
		/// Closes and forgets any open prompt so that the next click builds a new one.
		/// </summary>
		public override void Dismiss() {
			base.Dismiss();

			if(smoothnessDifficultiesDlg != null) {
				smoothnessDifficultiesDlg.Close();
				smoothnessDifficultiesDlg = null;
			}
		}

		/// <summary>
		/// Builds the prompt only when none is open, so repeated clicks reuse it. It gets one
		/// button per difficulty level, and button i is titled with level i, so the returned index
		/// casts straight back to a level. It records the current level and needs
		/// ActiveUser.instance to be set.
		/// </summary>
		private void ShowSmoothnessDifficultiesDialog() {
			if(smoothnessDifficultiesDlg == null) {
				string title = "Choose " + TeldeTix.Project.Config.Current.SmoothnessWordingCapitalized + " Difficulty";
				smoothnessDifficultiesDlg =
						GUIUtilities.Instance.PromptDialog(string.Empty,
		                                                   title,
		                                                   GUIUtilities.DialogWindowModalityClass.High,
		                                                   true);
				string[] buttonTitles = new string[(int)ActiveUser.DifficultyLevel.Count];
				for(int i = 0; i < (int)ActiveUser.DifficultyLevel.Count; ++i) {
					buttonTitles[i] = ActiveUser.GetDifficultyLevelString((ActiveUser.DifficultyLevel)i);
				}
				smoothnessDifficultiesDlg.SetButtonMaxHeight(Screen.ScalePixelsY(67));
				smoothnessDifficultiesDlg.SetButtonsTitles(buttonTitles);
				lastDifficultyLevel = ActiveUser.instance.CurrentDifficultyLevel;
			}
		}

		/// <summary>
		/// Runs on each OnGUI pass in two steps. First, if the level changed elsewhere since
		/// lastDifficultyLevel, it retitles the button and requests layout. Second, it polls the
		/// prompt. A choice that differs from the current level is stored, retitled and sent
		/// through SVClient when connected. For example, picking button 2 sets level 2 and the
		/// title becomes the lowercased wording plus " difficulty: " plus that level's string.
		/// </summary>
		private void SmoothnessDifficultiesDialogOnGUI() {
			if(buttons[(int)ButtonEnum.Quit].Visible && ActiveUser.instance != null && SVClient.instance != null && ActiveUser.DifficultyLevel.Count > 0 && lastDifficultyLevel != ActiveUser.instance.CurrentDifficultyLevel) {
				buttons[(int)ButtonEnum.SmoothnessDifficulty].Title = TeldeTix.Project.Config.Current.SmoothnessWordingCapitalized.ToLower() + " difficulty: " + ActiveUser.instance.CurrentDifficultyLevelString;
				lastDifficultyLevel = ActiveUser.instance.CurrentDifficultyLevel;
				needsLayout = true;
			}
			if(smoothnessDifficultiesDlg != null) {
				int value = smoothnessDifficultiesDlg.Value;
				// A negative value means no choice has been made yet, and the prompt stays
				// referenced.
				if(value >= 0) {
					if((ActiveUser.DifficultyLevel)value != ActiveUser.instance.CurrentDifficultyLevel) {
						ActiveUser.instance.CurrentDifficultyLevel = (ActiveUser.DifficultyLevel)value;
                        buttons[(int)ButtonEnum.SmoothnessDifficulty].Title = TeldeTix.Project.Config.Current.SmoothnessWordingCapitalized.ToLower() + " difficulty: " + ActiveUser.instance.CurrentDifficultyLevelString;
						if(SVClient.instance != null && SVClient.instance.IsConnected()) {
							SVClient.instance.SVSetDifficultyLevel((int)ActiveUser.instance.CurrentDifficultyLevel);
						}
						// Keeping lastDifficultyLevel in step stops the first step from retitling
						// again on the next pass.
						lastDifficultyLevel = ActiveUser.instance.CurrentDifficultyLevel;
	                    needsLayout = true;
					}
					// Dropping the reference after any choice ends polling.
					smoothnessDifficultiesDlg = null;
				}
			}
		}
    }

	
	/// <summary>
	/// Both bars and both backgrounds are null until their properties first create them.
	/// </summary>
	protected MMDefaultVerticalNavBar navigationBar;
	protected MMDefaultHorizontalNavBar externalNavigationBar;
    protected GUIElement background;
    protected GUIElement pageBackground;
	
    /// <summary>
    /// Created on first read with a flash color 24% of the way from yellow to white and a 1.1
    /// second flash; later reads return the same bar.
    /// </summary>
    public override MMTextGUIElement NavigationBar
    {
        get { 
			if(navigationBar == null) {
				navigationBar = new MMDefaultVerticalNavBar();
				navigationBar.TextFlashColor = Color.Lerp(Color.yellow, Color.white, 0.24f);
				navigationBar.TextFlashDuration = 1.1f;
            }
			return navigationBar;
        }
    }


	public override GUIElement ExternalNavigationBar {
        get { 
			if(externalNavigationBar == null) {
				externalNavigationBar = new MMDefaultHorizontalNavBar();
            }
			return externalNavigationBar;
        }
	}

	/// <summary>
	/// Acts only on a bar that already exists, so it never creates one just to dismiss it.
	/// </summary>
	public override void DismissExternalNavigationBar() {
		if(externalNavigationBar != null) {
			externalNavigationBar.Dismiss();
		}
	}

	public override GUIElement Background {
        get { 
			if(background == null) {
				background = new MMBackground();
			}
			return background;
        }
	}

    public override MainMenuNav.MMPage Page
    {
        get
        {
            return base.Page;
        }

        set
        {
            base.Page = value;
        }
    }
	
	protected override MMPageBase CreatePage(MainMenuNav.MMPage page)
	{
		MMPageBase pageBase = null;
		pageBase = base.CreatePage(page);
		return pageBase;
	}
	
    /// <summary>
    /// Cached like Background, but built from a texture path with false as the second argument.
    /// </summary>
    public override GUIElement PageBackground
    {
        get { 
            if(pageBackground == null) {
                pageBackground = new MMBackground("gui/MainMenu/MMMainBackground", false);
            }
            return pageBackground;
        }
	}

	/// <summary>
	/// A new Color is built on each read, with fixed RGB and full alpha.
	/// </summary>
	public override Color BaseColor
	{
		get{
			return new Color(0.071f, 0.612f, 0.78f, 1.0f);
		}
	}
}
