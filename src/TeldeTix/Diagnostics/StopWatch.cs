/*
 * Measures elapsed time from realtimeSinceStartup, so the time scale doesn't affect it, and runs
 * from construction.
 */
using UnityEngine;

namespace TeldeTix.Diagnostics {
	public class StopWatch {
		#region Declarations
		private bool isPaused;
		private float time;
		private float lastTimeStamp;
		#endregion

		#region Properties
		public bool IsPaused { get { return isPaused; } }
		#endregion

		#region Methods
		/// <summary>
		/// Resets the total to startTime and runs, even if it was paused.
		/// </summary>
		public void Start(float startTime = 0f) {
			isPaused = false;
			time = startTime;
			lastTimeStamp = UnityEngine.Time.realtimeSinceStartup;
		}

		public void Pause() {
			if (isPaused) {
				return;
			}

			time += UnityEngine.Time.realtimeSinceStartup - lastTimeStamp;
			lastTimeStamp = UnityEngine.Time.realtimeSinceStartup;
			isPaused = true;
		}

		public void Resume() {
			if (!isPaused) {
				return;
			}

			lastTimeStamp = UnityEngine.Time.realtimeSinceStartup;
			isPaused = false;
		}

		/// <summary>
		/// While running, a read adds the time since the last stamp to the total and takes a new
		/// stamp. While paused, the total stays fixed.
		/// </summary>
		public float Time {
			get {
				if (!isPaused) {
					time += UnityEngine.Time.realtimeSinceStartup - lastTimeStamp;
					lastTimeStamp = UnityEngine.Time.realtimeSinceStartup;
				}

				return time;
			}
		}
		#endregion

		#region Initialization
		public StopWatch() {
			Start();
		}
		#endregion
	}
}
