using TeldeTix.Diagnostics;
using UnityEngine;

namespace TeldeTix.Input
{
    /// <summary>
    /// Provides event notifications for any double-click on the left mouse button.
    /// </summary>
    public class DoubleClickDetector : MonoBehaviour
    {
        public delegate void DoubleClickDelegate(MousePosition mousePos);

        /// <summary>
        /// Register a callback here to get notification of double clicks from the left mouse button.
        /// This is fired once for every two mouse clicks on the left mouse button, and the time
        /// between left mouse button releases must be less than mouseButtonReleaseMaxDuration.
        /// </summary>
        public event DoubleClickDelegate DoubleClick;

        /// <summary>
        /// Determines the maximum amount of time a left mouse button can be held down and still
        /// consider that click to considered valid for purposes of a double-click.
        /// </summary>
        [SerializeField]
        [Tooltip(
            "Determines the maximum amount of time a left mouse button can be held down " +
            "and still consider that click to considered valid for purposes of a double-click.")]
        float mouseButtonHoldMaxDuration = 0.3f;

        /// <summary>
        /// Determines the maximum amount of time in-between mouse button releases that can exist
        /// between consecutive clicks to support the detection of a double-click.
        /// </summary>
        [SerializeField]
        [Tooltip(
            "Determines the maximum amount of time in-between mouse button releases " +
            "that can exist between consecutive clicks to support the detection of a " +
            "double-right-click.")]
        float mouseButtonReleaseMaxDuration = 0.3f;

        private StopWatch mouseTimer;
        private int clickCount;

        /// <summary>
        /// The timer is created paused, so the first press does not read elapsed time as a stale
        /// gap.
        /// </summary>
        void Start()
        {
            this.mouseTimer = new StopWatch();
            this.mouseTimer.Pause();
        }

        void Update()
        {
            if (UnityEngine.Input.GetMouseButtonDown(0))
            {
                // A press that comes too long after the last release starts a new count, so two
                // slow clicks never pair up.
                if (this.mouseTimer.Time > this.mouseButtonReleaseMaxDuration) { this.clickCount = 0; }
                // From here the timer measures how long the button is held.
                this.mouseTimer.Start(0.0f);
            }
            else if(UnityEngine.Input.GetMouseButtonUp(0))
            {
                if (this.mouseTimer.Time <= this.mouseButtonHoldMaxDuration)    // this was a valid click
                {
                    this.clickCount++;
                    // Restarted on release, so the next press measures the gap between releases.
                    this.mouseTimer.Start(0.0f);
                }
                else    // this was a held down click - do not count it as a click
                {
                    // A held press resets the count and leaves the timer paused at zero, so the
                    // next press begins fresh.
                    this.clickCount = 0;
                    this.mouseTimer.Start(0.0f);
                    this.mouseTimer.Pause();
                }
            }

            if (this.clickCount == 2)
            {
                // The timer and count are reset before listeners run, so a third click has to
                // start a new pair.
                this.mouseTimer.Pause();
                this.mouseTimer.Start(0.0f);
                this.clickCount = 0;
                if (this.DoubleClick != null)
                {
                    MousePosition mp = MousePosition.Current;
                    // Unity measures y from the bottom; listeners get y from the top, so y=100 on
                    // a 1080-high screen becomes 980.
                    mp.Y = Screen.height - mp.Y;    // coordinates need to be flipped to match Unity's coordinate system
                    this.DoubleClick.Invoke(mp);
                }
            }
        }
    }
}
