/*
 * Breath pacer whose behaviour is regular or adaptive, with events for breath-time changes,
 * behaviour changes and changes in whether adaptive behaviour is allowed.
 */
using System;

namespace TeldeTix
{

	public enum BreathPacerBehaviour
	{
		Regular,
		Adaptive
	}

	public delegate void BreathPacerBreathTimeChangedDelegate (IBreathPacer sender, float newBreathTime);

	public interface IBreathPacer
	{
		event BreathPacerBreathTimeChangedDelegate BreathTimeChanged;
		event Action<IBreathPacer> CurrentBehaviourChanged;
		event Action<IBreathPacer> AdaptiveBehaviourAllowednessChanged;

		/// <summary>
		/// Nullable, so it may report no behaviour.
		/// </summary>
		BreathPacerBehaviour? CurrentBehaviour {
			get;
		}

		bool AdaptiveBehaviourAllowed {
			get;
			set;
		}
	}
}
