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
    /// A display program that is not part of this code (InnerTube, ParticleEditor), shown with a settings file.
    /// </summary>
    public class Display : IRunnable
    {
        public string Name;
        public string SettingsFile;

        public bool CanRun { get { return !string.IsNullOrEmpty(Name); } }

        public void Run()
        {
            DisplayProgram.DisplayHost.Show(Name, SettingsFile);
        }

        public override string ToString()
        {
            return Name;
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
