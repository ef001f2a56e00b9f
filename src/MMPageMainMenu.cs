/*
 * Builds a column of roll buttons over a centred background image and opens another page or
 * section when one is clicked. InitPage makes one button for each enum value before Count, titled
 * from menuButtonTitles at the same index. LayoutPage reads menuButtons, so it must run after
 * InitPage. PassOnGUIPage draws the background and the buttons on each GUI pass and hands a
 * clicked button's index, cast back to the enum, to MenuButtonClicked.
 */
using UnityEngine;

using TeldeTix.Mobile;

/// <summary>
/// The page every chosen user lands on. It opens what no other page opens: the progress review,
/// the breath pacer, the training pages, graph training and the user list.
/// </summary>
public class MMPageMainMenu : MMPageBase
{
	/// <summary>
	/// Values index menuButtons, so the order must match menuButtonTitles.
	/// </summary>
	public enum MenuButtonEnum
	{
		ProgressReview = 0,
		SetPacer,
		Environments,
		MiniGames,
		InnerTube,
		ParticleEditor,
		GraphTraining,
		ChangeUser,
		/// <summary>
		/// Count is not a button; it sizes menuButtons, so menuButtonTitles needs at least Count
		/// entries or InitPage reads past its end.
		/// </summary>
		Count
	}

	static readonly string[] menuButtonTitles = new string[]
	{
		"progress review",
		"change breath pacer",
		"environments",
		"mini games",
		"inner tube",
		"particle editor",
		"graph training",
		"change user"
	};

	/// <summary>
	/// These fractions go to SizeRectInRect with CenterCenter alignment to place the background
	/// inside mainContentRect.
	/// </summary>
	private const float backgroundPercentX = 0.5f;
	private const float backgroundPercentY = 0.9f;
	private float menuButtonSpacing = 4;

	RollButton[] menuButtons;

	Rect backgroundImageRect;
	Texture backgroundImage;

	public override void InitPage(MainMenuNav.MMPage page)
	{
		backgroundImage = (Texture)ResourceLoader.Instance.Get("gui/MainMenu/UserBackground");

		menuButtons = new RollButton[(int)MenuButtonEnum.Count];
		for (int i = 0; i < menuButtons.Length; i++)
		{
			menuButtons[i] = new RollButton(RollButton.Type.Default, menuButtonTitles[i]);
		}
	}

	public override void LayoutPage()
	{
		MainMenuLayout.instance.SetLeftBarLabel("Welcome " + ActiveUser.instance.GetName() + ". Choose what you would like to do from the menu to the right.");

		backgroundImageRect = TeldeTix.Mobile.Calc.SizeRectInRect(mainContentRect, backgroundPercentX, backgroundPercentY, TeldeTix.Mobile.Calc.Align.CenterCenter, Vector2.zero, 0, true);

		// The buttons share the background's height, one under another, with the spacing above,
		// between and below them.
		float buttonHeight = (backgroundImageRect.height - menuButtonSpacing * (menuButtons.Length + 1)) / menuButtons.Length;
		float buttonY = backgroundImageRect.y + menuButtonSpacing;
		for (int i = 0; i < menuButtons.Length; i++)
		{
			// The width leaves the spacing free on both sides of each button.
			menuButtons[i].rect = new Rect(backgroundImageRect.x + menuButtonSpacing, buttonY, backgroundImageRect.width - 2 * menuButtonSpacing, buttonHeight);
			menuButtons[i].Build();

			buttonY += buttonHeight + menuButtonSpacing;
		}
	}

	public override void PassOnGUIPage()
	{
		GUI.DrawTexture(backgroundImageRect, backgroundImage);

		for (int i = 0; i < menuButtons.Length; i++)
		{
			if (menuButtons[i].GUIButton())
			{
				// The loop index is the enum value, because InitPage filled menuButtons in enum
				// order.
				MenuButtonClicked((MenuButtonEnum)i);
			}
		}
	}

	void MenuButtonClicked(MenuButtonEnum button)
	{
		switch (button)
		{
		case MenuButtonEnum.ProgressReview:
			MainMenuNav.instance.Open(MainMenuNav.MMPage.MultiSession);
			break;
		case MenuButtonEnum.SetPacer:
			MainMenuNav.instance.Open(MainMenuNav.MMPage.SetPacer);
			break;
		case MenuButtonEnum.Environments:
			MainMenuNav.instance.Open(MainMenuNav.MMPage.Environments);
			break;
		case MenuButtonEnum.MiniGames:
			MainMenuNav.instance.Open(MainMenuNav.MMPage.MiniGames);
			break;
		case MenuButtonEnum.InnerTube:
			MainMenuNav.instance.Open(MainMenuNav.MMPage.InnerTube);
			break;
		case MenuButtonEnum.ParticleEditor:
			MainMenuNav.instance.Open(MainMenuNav.MMPage.ParticleEditor);
			break;
		case MenuButtonEnum.GraphTraining:
			// Graph training opens a Nav section, while every other button opens a MainMenuNav
			// page.
			Nav.instance.OpenSection(Nav.Section.GraphTraining);
			break;
		case MenuButtonEnum.ChangeUser:
			MainMenuNav.instance.Open(MainMenuNav.MMPage.ChooseUser);
			break;
		}
	}
}
