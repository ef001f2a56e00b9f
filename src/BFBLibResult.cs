/*
 * Wraps a native result code so that building it from any code other than Ok fetches the library's
 * last error for the shared client application handle and passes it to LogAndFree. Converting it
 * to bool then simply tests for Ok.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public struct BFBLibResult {
	public BFBLibResult(TeldeTix.BFBLibInterop.SVPrototypeApplicationResultCode resultCode)
	{
		Code = resultCode;

		// Returning early on Ok means the native error query runs only when a call failed.
		if (Code == TeldeTix.BFBLibInterop.SVPrototypeApplicationResultCode.Ok)
		{
			return;
		}

		IntPtr lastError;
		SVPrototypeApplicationGetLastError(SVClient.instance.AppHandle, out lastError);
		TeldeTix.BFBLibInterop.SVPrototypeApplicationLastError.LogAndFree(SVClient.instance.AppHandle, ref lastError);
	}

	public TeldeTix.BFBLibInterop.SVPrototypeApplicationResultCode Code { get; private set; }

	/// <summary>
	/// Lets a native call's return code be assigned straight to a BFBLibResult, which triggers the
	/// error logging in the constructor.
	/// </summary>
	public static implicit operator BFBLibResult(TeldeTix.BFBLibInterop.SVPrototypeApplicationResultCode resultCode)
	{
		return new BFBLibResult(resultCode);
	}

	public static implicit operator bool(BFBLibResult result)
	{
		return result.Code == TeldeTix.BFBLibInterop.SVPrototypeApplicationResultCode.Ok;
	}

    #region SVPrototypeApplicationNative

    [DllImport("BFBLib", EntryPoint = "SVPrototypeApplicationGetLastError")]
    private static extern TeldeTix.BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetLastError(IntPtr app, out IntPtr lastError);

    #endregion // SVPrototypeApplicationNative
}
