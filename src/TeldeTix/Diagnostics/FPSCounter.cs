/*
 * Measures frames per second from real-time frame stamps covering about the last second, and
 * raises an event about once a second with that rate. Update must run once per frame after Start,
 * and Stop clears the history.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TeldeTix.Diagnostics {
	public class FPSCounter {
		public delegate void LastSecondFPSCalculatedDelegate(float fps);

		#region Properties
		private StopWatch eventStopWatch = new StopWatch();
		private StopWatch measuredValueStopWatch = new StopWatch();
		private LinkedList<float> frameTimeStampHistory = new LinkedList<float>();
		#endregion

		#region Events
		public event LastSecondFPSCalculatedDelegate LastSecondFPSCalculated;
		#endregion

		#region Methods
		public void Start() {
			eventStopWatch.Start();
			measuredValueStopWatch.Start();
		}

		public void Stop() {
			Debug.LogWarning("FPS can't be calculated while the FPS counter is disabled");
			frameTimeStampHistory.Clear();
		}

		public void Update() {
			frameTimeStampHistory.AddLast(measuredValueStopWatch.Time);
			var frameTimeStampHistoryNode = frameTimeStampHistory.First;
			// Drops the oldest stamp while the next one is still at least 1 s older than the
			// newest. This keeps one stamp at or past the 1 s edge: stamps 0, 0.5, 1.2 and 1.6
			// lose only 0.
			while (true) {
				if (frameTimeStampHistory.Last.Value - frameTimeStampHistoryNode.Value <= 1f) {
					break;
				}
				var nextNode = frameTimeStampHistoryNode.Next;
				if (frameTimeStampHistory.Last.Value - nextNode.Value < 1f) {
					break;
				}
				frameTimeStampHistory.Remove(frameTimeStampHistoryNode);
				frameTimeStampHistoryNode = nextNode;
			}

			// Restarting at zero drops any time past the full second.
			if (eventStopWatch.Time >= 1f) {
				if (LastSecondFPSCalculated != null) {
					LastSecondFPSCalculated(MeasuredValue);
				}
				eventStopWatch.Start();
			}
		}

		/// <summary>
		/// Intervals divided by span: for 0.5, 1.2 and 1.6 this is 2 / 1.1 ≈ 1.82. Fewer than two
		/// stamps give 0.
		/// </summary>
		public float MeasuredValue {
			get {
				return frameTimeStampHistory.Count >= 2
					? (frameTimeStampHistory.Count - 1) / (frameTimeStampHistory.Last.Value - frameTimeStampHistory.First.Value)
					: 0f;
			}
		}
		#endregion
	}
}
