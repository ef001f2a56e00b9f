/*
 * Runs one FPSCounter per singleton object: it starts the counter on enable, stops it on disable
 * and feeds it every frame. impl exists only after OnAwake has run.
 */
using UnityEngine;

namespace TeldeTix.Diagnostics {
	public class FPSCounterBehaviour : Singleton<FPSCounterBehaviour> {
		private FPSCounter impl;

		public event FPSCounter.LastSecondFPSCalculatedDelegate LastSecondFPSCalculated {
			add { impl.LastSecondFPSCalculated += value; }
			remove { impl.LastSecondFPSCalculated -= value; }
		}

		protected override void OnAwake() {
			impl = new FPSCounter();
		}

		void OnEnable() {
			impl.Start();
		}

		void OnDisable() {
			impl.Stop();
		}

		void Update() {
			impl.Update();
		}

		public float MeasuredValue { get { return impl.MeasuredValue; } }
	}
}
