using System.IO;
using System.Text;
using UnityEngine;

using TeldeTix.Mobile;

/// <summary>
/// What the main menu offers on every page but the user pages: Escape goes back to the main menu
/// page, and the clinical control panel that the left bar's button shows.
/// </summary>
public static class GlobalKeyCheck
{
	private enum PanelButtonEnum
	{
		ExportMultisession = 0,
		Close,
		Count
	}

	private static readonly string[] panelButtonTitles = new string[]
	{
		"export all sessions to Excel CSV",
		"close"
	};

	private static GUIUtilities.DialogWindowResult<int> panelDlg;

	/// <summary>
	/// Whether the clinical control panel shows.
	/// </summary>
	public static bool Visible { get; set; }

	/// <summary>
	/// Escape closes the panel; without the panel it leaves the page for the main menu page.
	/// Nothing happens while a dialog is up.
	/// </summary>
	public static void OnUpdateCheckKeys()
	{
		if (!Input.GetKeyDown(KeyCode.Escape) || GUIUtilities.Instance.IsModal)
			return;

		if (Visible)
		{
			Visible = false;
		}
		else if (MainMenuNav.instance.GetCurrentPage() != MainMenuNav.MMPage.MainMenu)
		{
			MainMenuNav.instance.Open(MainMenuNav.MMPage.MainMenu);
		}
	}

	/// <summary>
	/// Shows the clinical control panel while Visible and acts on its buttons; any answer closes it.
	/// </summary>
	public static void OnGuiCheckKeys()
	{
		if (!Visible)
		{
			if (panelDlg != null)
			{
				panelDlg.Close();
				panelDlg = null;
			}
			return;
		}

		if (panelDlg == null)
		{
			panelDlg = GUIUtilities.Instance.PromptDialog(string.Empty, "clinical control panel", GUIUtilities.DialogWindowModalityClass.High, true);
			panelDlg.SetButtonsTitles(panelButtonTitles);
		}

		int value = panelDlg.Value;
		// A negative value means the panel has no answer yet.
		if (value >= 0)
		{
			panelDlg = null;
			Visible = false;
			if ((PanelButtonEnum)value == PanelButtonEnum.ExportMultisession)
			{
				ExportMultisession();
			}
		}
	}

	/// <summary>
	/// Writes the sessions of the current review, one line a session, to a CSV file in the user's
	/// sessions directory, and tells the user where.
	/// </summary>
	public static void ExportMultisession()
	{
		if (SVClient.instance == null || string.IsNullOrEmpty(SVClient.instance.UserSessionsDirectoryPath))
		{
			GUIUtilities.Instance.MessageBox(string.Empty, "No user is loaded, there are no sessions to export.", DialogWindow.Type.OK, GUIUtilities.DialogWindowModalityClass.Low, false);
			return;
		}

		StringBuilder csv = new StringBuilder("Date,Session,Type,Subtype,Duration,File\n");
		int count = 0;
		for (int i = 0; i < SessionReview.GetCurrentSummarySetSize(); i++)
		{
			SessionReview.Summary summary = SessionReview.GetSummaryFromCurrentSet(i);
			if (summary.CurrentState != SessionReview.Summary.State.Ready)
				continue;
			csv.AppendFormat("{0},\"{1}\",{2},{3},{4},\"{5}\"\n", summary.Date.ToString("yyyy-MM-dd HH:mm:ss"), summary.SessionName, summary.SessionType, summary.SessionSubType, summary.Duration, summary.FileName);
			count++;
		}

		string path = Path.Combine(SVClient.instance.UserSessionsDirectoryPath, "AllSessions.csv");
		File.WriteAllText(path, csv.ToString());
		Debug.Log("Exported " + count + " sessions to " + path);
		GUIUtilities.Instance.MessageBox(string.Empty, "Exported " + count + " sessions to " + path, DialogWindow.Type.OK, GUIUtilities.DialogWindowModalityClass.Low, false);
	}
}
