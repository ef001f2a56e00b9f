using UnityEngine;

/// <summary>
/// Opens what the menus and Nav offer to run: a game scene, graph training, the coach.
/// </summary>
public static class Game
{
    public interface IRunnable
    {
        bool CanRun { get; }
        void Run();
    }

    /// <summary>
    /// What to run, with the flags the menus give it.
    /// </summary>
    public struct Parameters<T> where T : IRunnable
    {
        public T Data;
        public bool CalibrationAllowed;
        public bool MicrophoneAudioPromptDisabled;
        public bool TwoPersonModeSupported;

        public static implicit operator Parameters<IRunnable>(Parameters<T> parameters)
        {
            return new Parameters<IRunnable> {
                Data = parameters.Data,
                CalibrationAllowed = parameters.CalibrationAllowed,
                MicrophoneAudioPromptDisabled = parameters.MicrophoneAudioPromptDisabled,
                TwoPersonModeSupported = parameters.TwoPersonModeSupported
            };
        }
    }

    /// <summary>
    /// The parameters of what was opened last.
    /// </summary>
    public static Parameters<IRunnable> Current { get; private set; }

    public static void Open(Parameters<IRunnable> parameters)
    {
        if (parameters.Data == null || !parameters.Data.CanRun)
        {
            Debug.LogWarning("Cannot open " + parameters.Data);
            return;
        }
        Current = parameters;
        parameters.Data.Run();
    }
}
