/*
 * Polls the client's device error and session status every frame and tracks whether an alert box
 * is open. It closes the box when the client disconnects or the status changes. The cached code
 * and message let Update act only on a change, and clearing them forces a fresh check. BecameShown
 * and BecameHidden report the box's transitions; WrappedTime subscribes to them only when its
 * pause constant is on.
 */
using System;
using UnityEngine;
using TeldeTix;
using TeldeTix.Biofeedback;
using TeldeTix.Session;

namespace TeldeTix {
	public class StatusAlert : Singleton<StatusAlert> {
		#region Declarations
		private interface MessageBoxHandle {
			void Close();
			void Layout();
		}
		#endregion

		#region Properties
		string lastGlobalStatusMessage = string.Empty;
		int? lastGlobalStatusCode = null;

		MessageBoxHandle messageBox = null;

		int screenWidth = 0;
		int screenHeight = 0;

		static bool ignoreSessionStatus = false;
		#endregion

		#region Events
		public static event Action BecameShown;
		public static event Action BecameHidden;
		#endregion

		#region Methods
		/// <summary>
		/// -1 means alert-worthy: a pausing device error, or, unless session status is ignored, any
		/// session state other than Recording. Otherwise it returns 1.
		/// </summary>
		private static int GlobalStatusCode {
			get {
				if (SVClient.instance.GenericDevice.LastErrorKind == DeviceErrorKind.PausingError) {
					return -1;
				}
				if (!ignoreSessionStatus && SVClient.instance.CurrentSession.Status != SessionStatus.Recording) {
					return -1;
				}
				return 1;
			}
		}

		/// <summary>
		/// A pausing device error outranks session state. Stopped and Paused get fixed texts, and
		/// any other state gets none.
		/// </summary>
		private static string GlobalStatusMessage {
			get {
				if (SVClient.instance.GenericDevice.LastErrorKind == DeviceErrorKind.PausingError) {
					return SVClient.instance.GenericDevice.LastErrorMessage;
				}
				if (ignoreSessionStatus) {
					return string.Empty;
				}
				if (SVClient.instance.CurrentSession.Status == SessionStatus.Stopped) {
					return "Session Stopped";
				}
				if (SVClient.instance.CurrentSession.Status == SessionStatus.Paused) {
					return "Session Paused";
				}
				return string.Empty;
			}
		}

		/// <summary>
		/// The name checks match only a single connected device, because GenericDevice.Name joins
		/// several names with spaces.
		/// </summary>
		private static string GlobalStatusDevice {
			get {
				if (SVClient.instance.GenericDevice.LastErrorKind == DeviceErrorKind.PausingError) {
					string deviceName = SVClient.instance.GenericDevice.Name;
					if (deviceName == "WD") {
						return "Finger Sensor Error";
					} else if (deviceName == "GP8") {
						return "GP8 Amp Error";
					}
					return SVClient.instance.GenericDevice.UserFriendlyName;
				}
				if (ignoreSessionStatus) {
					return string.Empty;
				}
				if (SVClient.instance.CurrentSession.Status != SessionStatus.Recording) {
					return "Session Status";
				}
				return string.Empty;
			}
		}

		private void Update() {
			bool doNotify = false;

			// This needs to be done inside StatusAlert to handle different kinds of status messages.
			if (SVClient.instance == null || !SVClient.instance.IsConnected()) {
				// Clearing the cached code makes the first connected frame afterwards count as a
				// change.
				lastGlobalStatusCode = null;
				if (messageBox != null) {
					messageBox.Close();
					messageBox = null;
					doNotify = true;
				}
			} else {
				int globalStatusCode = StatusAlert.GlobalStatusCode;
				string globalStatusMessage = StatusAlert.GlobalStatusMessage;
				// Acts only when the code or message differs from the cached one, or when nothing
				// is cached yet.
				if (!lastGlobalStatusCode.HasValue
					|| globalStatusCode != lastGlobalStatusCode.Value
					|| globalStatusMessage != lastGlobalStatusMessage) {
					bool wasMessageBoxShown = (messageBox != null);
					if (messageBox != null) {
						messageBox.Close();
						messageBox = null;
						doNotify = true;
					}
					if (globalStatusCode < 0 && messageBox != null) {
						doNotify = !wasMessageBoxShown;
						messageBox.Layout();
					}

					lastGlobalStatusCode = globalStatusCode;
					lastGlobalStatusMessage = globalStatusMessage;
				}
			}

			// The cached size starts at 0, so the first frame always records the screen size.
			if (screenWidth != Screen.width || screenHeight != Screen.height) {
				screenWidth = Screen.width;
				screenHeight = Screen.height;
				if (messageBox != null) {
					messageBox.Layout();
				}
			}

			// Transitions are reported after all the checks, so one frame raises at most one
			// event.
			if (doNotify) {
				if (messageBox != null) {
					// An alert is shown
					if (BecameShown != null) {
						BecameShown();
					}
				} else {
					// An alert got closed
					if (BecameHidden != null) {
						BecameHidden();
					}
				}
			}
		}

		/// <summary>
		/// IsAlive is checked first because reading Instance would otherwise create a new singleton
		/// object.
		/// </summary>
		public static bool IsShown {
			get { return IsAlive && Instance.messageBox != null; }
		}

		/// <summary>
		/// Resets every cache so that re-enabling re-checks status and screen size from scratch. A
		/// box closed here is reported as hidden.
		/// </summary>
		private void OnDisable() {
			lastGlobalStatusCode = null;
			lastGlobalStatusMessage = string.Empty;
			screenWidth = 0;
			screenHeight = 0;

			if (messageBox != null) {
				messageBox.Close();
				messageBox = null;
				if (BecameHidden != null) {
					BecameHidden();
				}
			}
		}

		/// <summary>
		/// A change clears the cache and runs Update at once, so it takes effect without waiting
		/// for the next frame.
		/// </summary>
		public static bool IgnoreSessionStatus {
			get {
				return ignoreSessionStatus;
			}
			set {
				if (ignoreSessionStatus != value) {
					ignoreSessionStatus = value;
					if (IsAlive) {
						Instance.lastGlobalStatusCode = null;
						Instance.lastGlobalStatusMessage = string.Empty;
						Instance.Update();
					}
				}
			}
		}
		#endregion
	}
}
