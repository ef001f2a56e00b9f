/*
 * Each GUI pass draws a faint build-date label at the bottom-left, computed from the executing
 * assembly's version numbers.
 */
using System;
using System.Reflection;
using UnityEngine;


public class VersionNumber : MonoBehaviour {
	private GUIStyle buildDateStyle;

	// Use this for initialization
	void Start () {
		buildDateStyle = new GUIStyle ();

		buildDateStyle.font = (Font)Resources.Load("Fonts/DIN 18");
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	void OnGUI() {
		GUI.color = new Color(0, 0, 0, .25f);
		Version version = Assembly.GetExecutingAssembly().GetName().Version;
		DateTime epochDt = new DateTime(2000, 1, 1, 0, 0, 0);
		// Build is a day count and Revision counts 2-second steps. Example: Build 100 and Revision
		// 1800 give 100 days and 3600 seconds after the epoch.
		TimeSpan daysSinceEpoch = new TimeSpan(version.Build, 0, 0, version.Revision * 2);
		DateTime buildDate = epochDt.Add(daysSinceEpoch);
		GUI.Label (new Rect (0, Screen.height - 22, 200, 30), "  Build Date: "  + buildDate.ToShortDateString(), buildDateStyle);
		// GUI.color is global, so it is reset to keep later GUI drawing untinted.
		GUI.color = new Color(1, 1, 1, 1);
	}
}
