namespace ValneVio.Synchronizers
{
    /// <summary>
    /// A time source that playback follows (clock, MIDI time code, audio).
    /// </summary>
    public interface ISynchronizer
    {
        long Duration { get; }
        bool CanBeRepeated { get; }
        bool IsPlaying { get; }
        bool IsPaused { get; }
        object SpecialData { get; }
        SynchronizerUserControl UC { get; }
        bool HasSettingsDialog();
        void DisplaySettingsDialog(out bool wasChanged);
        bool Play(long playFrom);
        void Stop();
        void Pause();
        void PauseAt(long time);
        void Resume();
        long GetTime();
    }
}
