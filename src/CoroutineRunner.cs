/*
 * Counts frames by raising a public counter once per Update call.
 */
using UnityEngine;

public class CoroutineRunner : Singleton<CoroutineRunner>
{
    /// <summary>
    /// Starts at zero and only Update raises it.
    /// </summary>
    public ulong CurrentFrameNumber { get; private set; }

    private void Update()
    {
        ++CurrentFrameNumber;
    }
}
