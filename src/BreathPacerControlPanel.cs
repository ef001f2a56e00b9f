/*
 * Shows a modal breath pacer settings dialog and applies each choice to the active user, sending
 * breath-time changes to the client when it is connected. Open builds the dialog through Rebuild.
 * Update then polls it every frame, reads which button and option were picked, updates the user,
 * and rebuilds when the set of buttons must change. Button indices depend on the pacer mode, so
 * Update's index checks must follow the AddButton order in Rebuild.
 */
using UnityEngine;
using TeldeTix.Mobile;

public class BreathPacerControlPanel : Singleton<BreathPacerControlPanel>
{
    /// <summary>
    /// The open dialog, or null when the panel is closed; Visible and the early return in Update
    /// rely on this. Its value pairs a button index with the chosen option index.
    /// </summary>
    GUIUtilities.DialogWindowWithPopupsResult<Util.Pair<int, int>> dialogWindow;
    /// <summary>
    /// Constant-mode breath times, in the same order as the options on the third button, so option
    /// index 3 selects 10.
    /// </summary>
    static readonly float[] ConstantPacerBreathTimes = new float[] {
        7, 8, 9, 10, 11, 12
    };

    /// <summary>
    /// Last seen screen size. It is refreshed even while the panel is closed, so only a change seen
    /// while the dialog exists resizes it.
    /// </summary>
    int screenWidth, screenHeight;
    private void Update()
    {
        bool doRebuild = false;

        if(screenWidth != TeldeTix.Screen.Width || screenHeight != TeldeTix.Screen.Height)
        {
            screenWidth = TeldeTix.Screen.Width;
            screenHeight = TeldeTix.Screen.Height;
            doRebuild = true;
        }

        if(dialogWindow == null)
        {
            return;
        }

        if(doRebuild)
        {
            dialogWindow.ParentRect =  new Rect(0, 0,TeldeTix.Screen.Width, TeldeTix.Screen.Height);
        }

        // Button indices follow Rebuild: 0 units, 1 mode, then 2 breath time and 3 Close in
        // constant mode, or 2 Close in adaptive mode.
        var value = dialogWindow.Value;

        if(value.First < 0) // none selected
        {
            return;
        }

        bool buttonNamesUpdated = false;
        if(value.First == 0) // pacer units
        {
            // Option 1 is "breaths per minute" in the list Rebuild passes, so option 0 means
            // seconds per breath.
            bool newIsBPM = value.Second == 1;
            if(ActiveUser.instance.IsBreathsPerMinute != newIsBPM)
            {
                ActiveUser.instance.IsBreathsPerMinute = newIsBPM;
                dialogWindow.SetButtonTitle(value.First, "Pacer Units: " + (ActiveUser.instance.IsBreathsPerMinute ? "breaths per minute" : "seconds per breath"));
                buttonNamesUpdated = true;
            }
        }
        else if(value.First == 1) // constant or adaptive
        {
            // Option 0 is "Adaptive" in the mode list, so option 1 selects the constant pacer.
            var newIsAdaptive = value.Second == 0;
            if(ActiveUser.instance.UsesAdaptiveBreathPacer != newIsAdaptive)
            {
                ActiveUser.instance.UsesAdaptiveBreathPacer = newIsAdaptive;
                // Leaving adaptive mode sends the user's current breath time with a second
                // argument of 0. Picking a constant time below sends 1.
                if(!ActiveUser.instance.UsesAdaptiveBreathPacer && SVClient.instance != null && SVClient.instance.IsConnected())
                {
                    SVClient.instance.SVSetBreathTime(ActiveUser.instance.BreathTime, 0);
                }
                dialogWindow.SetButtonTitle(value.First, (ActiveUser.instance.UsesAdaptiveBreathPacer ? "Adaptive" : "Constant") + " Pacer");
                // A mode change adds or removes the breath-time button, so the rebuild at the end
                // keeps the indices checked above in line with the dialog.
                buttonNamesUpdated = true;
            }
        }
        else if(!ActiveUser.instance.UsesAdaptiveBreathPacer && value.First == 2) // constant breath time option
        {
            var breathTime = ConstantPacerBreathTimes[value.Second];
            if(!Mathf.Approximately(ActiveUser.instance.BreathTime, breathTime))
            {

                ActiveUser.instance.BreathTime = breathTime;
                if(SVClient.instance != null && SVClient.instance.IsConnected())
                {
                    SVClient.instance.SVSetBreathTime(breathTime, 1);
                }
                // Only this button's title changes and the button set stays the same, so no
                // rebuild is requested.
                dialogWindow.SetButtonTitle(value.First, GetBreathPacerRateString(ActiveUser.instance.BreathTime) + " " + ActiveUser.instance.GetSecondsPerBreathLabel());
            }
        }
        else if(
            (!ActiveUser.instance.UsesAdaptiveBreathPacer && value.First == 3) || // close option for constant
            (ActiveUser.instance.UsesAdaptiveBreathPacer && value.First == 2) // close option for adaptive
        )
        {
            dialogWindow.Close();
            // Clearing the field makes Visible false and lets Open build a fresh dialog.
            dialogWindow = null;
        }

        if(buttonNamesUpdated)
        {
            Rebuild();
        }
    }

    static string GetBreathPacerRateString(float breathTime)
    {
        // Converts to the user's unit, then shows one decimal only for fractional values: 7.5
        // gives "7.5" and 10.0 gives "10".
        breathTime = ActiveUser.instance.GetBPMIfNeeded(breathTime);
        var fraction = breathTime - Mathf.Floor(breathTime);

        if(fraction > 0)
        {
            return breathTime.ToString("F1"); // 1 decimal place
        }
        return Mathf.FloorToInt(breathTime).ToString();
    }

    void Rebuild()
    {
        // Closes any earlier window first, so only one dialog exists at a time.
        if(dialogWindow != null)
        {
            dialogWindow.Close();
            dialogWindow = null;
        }

        dialogWindow = GUIUtilities.Instance.AdvancedPromptDialog("Breath Pacer Control Panel", string.Empty, GUIUtilities.DialogWindowModalityClass.High, _isModal: true);
        dialogWindow.SetButtonMaxHeight(TeldeTix.Screen.ScalePixelsY(123));
        dialogWindow.AddButton("Pacer Units: " + (ActiveUser.instance.IsBreathsPerMinute ? "breaths per minute" : "seconds per breath"), new [] {"seconds per breath", "breaths per minute"});

        dialogWindow.AddButton((ActiveUser.instance.UsesAdaptiveBreathPacer ? "Adaptive" : "Constant") + " Pacer", new [] {"Adaptive", "Constant"});
        if(!ActiveUser.instance.UsesAdaptiveBreathPacer)
        {
            // Option labels use the user's current unit, so a unit change must rebuild to refresh
            // them.
            string[] constantPacerTimeValues = new string[ConstantPacerBreathTimes.Length];
            for(var n = 0; n < ConstantPacerBreathTimes.Length; n++)
            {
                constantPacerTimeValues[n] = GetBreathPacerRateString(ConstantPacerBreathTimes[n]);
            }
            dialogWindow.AddButton(GetBreathPacerRateString(ActiveUser.instance.BreathTime) + " " + ActiveUser.instance.GetSecondsPerBreathLabel(), constantPacerTimeValues);
        }
        dialogWindow.AddButton("Close", null);

        dialogWindow.ParentRect = new Rect(0, 0, TeldeTix.Screen.Width, TeldeTix.Screen.Height);
    }

    private void DoOpen()
    {
        // Opening while already open keeps the existing dialog.
        if(dialogWindow != null)
        {
            return;
        }
        Rebuild();
    }

    public static void Open()
    {
        Instance.DoOpen();
    }

    public static bool Visible { get { return Instance.dialogWindow != null; } }
}
