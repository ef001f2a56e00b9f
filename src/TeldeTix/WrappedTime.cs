/*
 * Keeps target values for Unity's timeScale and fixedDeltaTime and writes them through. Its alert
 * handlers zero both values while a status alert is shown and restore the targets when it hides.
 * With PAUSE_TIME_WHEN_STATUS_ALERT_SHOWN false, the setters always write through and no handlers
 * are subscribed.
 */
using System;
using TeldeTix;
using UnityEngine;

namespace TeldeTix {
	public static class WrappedTime {
		#region Properties
		private const bool PAUSE_TIME_WHEN_STATUS_ALERT_SHOWN = false;

		private static float targetTimeScale;
		private static float targetFixedDeltaTime;
		#endregion

		#region Methods
		/// <summary>
		/// Returns the stored target rather than Unity's current value, so direct writes to
		/// Time.timeScale are not seen here.
		/// </summary>
		public static float timeScale {
			get {
				return targetTimeScale;
			}
			set {
				targetTimeScale = value;
				if (!PAUSE_TIME_WHEN_STATUS_ALERT_SHOWN || !Singleton<StatusAlert>.IsAlive || !StatusAlert.IsShown) {
					UnityEngine.Time.timeScale = targetTimeScale;
				}
			}
		}

		public static float fixedDeltaTime {
			get {
				// NaN marks a value that was never read, so the first read copies Unity's
				// fixedDeltaTime.
				if (float.IsNaN(targetFixedDeltaTime)) {
					// Potentially never initialized. Need to bootstrap it.
					targetFixedDeltaTime = UnityEngine.Time.fixedDeltaTime;
				}
				return targetFixedDeltaTime;
			}
			set {
				targetFixedDeltaTime = value;
				if (!PAUSE_TIME_WHEN_STATUS_ALERT_SHOWN || !Singleton<StatusAlert>.IsAlive || !StatusAlert.IsShown) {
					UnityEngine.Time.fixedDeltaTime = targetFixedDeltaTime;
				}
			}
		}

		/// <summary>
		/// Saves the live values as targets before zeroing them, so the hide handler can restore
		/// them.
		/// </summary>
		private static void OnStatusAlertBecameShown() {
			targetTimeScale = UnityEngine.Time.timeScale;
			targetFixedDeltaTime = UnityEngine.Time.fixedDeltaTime;
			UnityEngine.Time.timeScale = 0f;
			UnityEngine.Time.fixedDeltaTime = 0f;
		}

		private static void OnStatusAlertBecameHidden() {
			UnityEngine.Time.timeScale = targetTimeScale;
			UnityEngine.Time.fixedDeltaTime = targetFixedDeltaTime;
		}
		#endregion

		static WrappedTime() {
			targetTimeScale = 1f;
			targetFixedDeltaTime = float.NaN;
			if (PAUSE_TIME_WHEN_STATUS_ALERT_SHOWN) {
				StatusAlert.BecameShown += new Action(OnStatusAlertBecameShown);
				StatusAlert.BecameHidden += new Action(OnStatusAlertBecameHidden);
			}
		}
	}
}
