/*
 * Holds one measurement's description, value and display settings in public fields, with getters
 * and setters over them. GetRangedValue maps the value into the low–high range as a fraction from
 * 0 to 1.
 */
using UnityEngine;
using System.Collections;

public class Measurements
{
	public string id;
	public string mName;
	public string units;
	public string shortUnits;

	public string xmlAttribute;
	public float val;
	public float low;
	public float high;
	public Color valueColor;
	public bool isSpectral;
	public ArrayList spectral;
	public float timeStamp;

    /// <summary>
    /// These are static IDs. The last two repeat two earlier IDs with a _D2 suffix added.
    /// </summary>
    public static readonly string ID_VALENCE = "WDZ18";
    public static readonly string ID_AROUSAL = "WDZ19";
    public static readonly string ID_ACTIVITY = "WDZ20";

    public static readonly string ID_SCLRANGED = "WDZ29";
    public static readonly string ID_SCLABOVEAVERAGERANGED = "WDZ25";
    public static readonly string ID_SCLSTABILITYRANGED = "WDZ27";

    public static readonly string ID_HRRANGERANGED = "WDZ32";
    public static readonly string ID_HRMIRROREDRANGED = "WDZ23";
    public static readonly string ID_HRSMOOTH = "WDZ31";
    public static readonly string ID_HRVRANGED = "WDZ26";

    public static readonly string ID_HRLF = "WDZ33";
    public static readonly string ID_HRHF = "WDZ34";
    public static readonly string ID_LFDOMINANT = "WDZ35";

    public static readonly string ID_VALENCEADJUSTED = "WDZ39";
    public static readonly string ID_EMOTIONSTRENGTHSARRAY = "WDZ36";

    public static readonly string ID_AROUSAL_USER2 = "WDZ19_D2";
    public static readonly string ID_VALENCEADJUSTED_USER2 = "WDZ39_D2";


    /// <summary>
    /// The defaults give a range of 0 to 1, so GetRangedValue returns val clamped to 0–1 until
    /// SetLow or SetHigh change it. timeStamp starts at -1 and spectral starts as an empty list.
    /// </summary>
    public Measurements()
	{
		mName = string.Empty;
		units = string.Empty;
		shortUnits = string.Empty;
		xmlAttribute = string.Empty;
		val = 0f;
		low = 0f;
		high = 1f;
		isSpectral = false;
		spectral = new ArrayList();
		spectral.Clear();
		valueColor = Color.clear;
		timeStamp = -1f;
	}

	/// <summary>
	/// Empties the spectral list in place, so any code holding a reference to the same ArrayList
	/// sees it emptied too.
	/// </summary>
	public void ResetSpectral()
	{
		spectral.Clear();
	}

	public void SetID(string txt)
	{
		id = txt;
	}
	public string GetID()
	{
		return id;
	}

	public void SetName(string txt)
	{
		mName = txt;
	}
	public string GetName()
	{
		return mName;
	}

	public void SetUnit(string txt)
	{
		units = txt;
	}
	public string GetUnit()
	{
		return units;
	}

	public void SetShortUnit(string txt)
	{
		shortUnits = txt;
	}
	public string GetShortUnit()
	{
		return shortUnits;
	}

	public float GetLow()
	{
		return low;
	}
	public float GetHigh()
	{
		return high;
	}

	public void SetLow(float _low)
	{
		low = _low;
	}
	public void SetHigh(float _high)
	{
		high = _high;
	}

	public void SetColorForValue(Color clr)
	{
		valueColor = clr;
	}
	public Color GetColorForValue()
	{
		return valueColor;
	}

	/// <summary>
	/// Returns the linear position of val between low and high, clamped. With low 10 and high 20,
	/// val 15 gives 0.5, val 25 gives 1.5 clamped to 1, and val 5 gives 0.
	/// </summary>
	public float GetRangedValue()
	{
		return Mathf.Clamp01((val - low) / (high - low));
	}

	public float TimeStamp
	{
		get { return timeStamp; }
		set { timeStamp = value; }
	}
}
