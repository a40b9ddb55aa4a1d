/*
 * Checks a wave file path before it is used and may replace it with a newly saved copy. If the
 * file is locked, or its audio range does not match and WaveDisplay does not have it open, the
 * user is asked whether to save under a different name. The save runs inside a progress dialog
 * whose callback updates the shared wavPath field. On success the new path is written back through
 * the ref parameter. The method returns false when the user declines or the save fails, and true
 * otherwise.
 */
using System.Windows;

using ValneVio.Screengraphic;
using ValneVio.Zoner;
using ValneVio.Audio;

sealed class FileOpenGuard
{

    /// <summary>
    /// This holds the path under check. The progress callback passes it by ref to SaveToNewFile,
    /// which can replace it with the new name.
    /// </summary>
    private string wavPath;
    private AudioFileChecker wavepathFileHandler = new AudioFileChecker(); 

    public FileOpenGuard()
    {}

    public bool ValidateFilePath(ref string _wavPath)
    {
            wavPath = _wavPath;
            // The lock is checked first. A locked file returns from this branch, so the audio
            // range check below never runs for it.
            if (wavepathFileHandler.IsWaveFileLocked(wavPath))
            {
                if (MessageBox.Show("Wavefile is locked. Do you want to save it under a different name?", "Wave is Locked", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return false;
                if (SaveToNewWaveFile())
                {
                    _wavPath = wavPath;
                    return true;
                }
                else
                    return false;
            }
                
            // A new copy is offered only when both conditions hold: the audio range differs and
            // the file is not currently open in WaveDisplay.
            if (!wavepathFileHandler.HasWaveFileSameAudioRange(wavPath) && !WaveDisplay.IsOpenedWavFile(wavPath))
            {
                if (MessageBox.Show("We are not able to ensure, that the wavefile is for this project.\n Do you want to save it under a different name?", "Wave is Locked", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return false;
                if (SaveToNewWaveFile())
                {
                    _wavPath = wavPath;
                    return true;
                }
                else
                    return false;
            }
        return true;
    }


    bool SaveToNewWaveFile()
    {
        // The dialog runs SaveToNewWaveFileRetest. Its EndStatus and EndMessage are read only
        // after ShowDialog returns.
        ValneVio.SystemUtils.ProgressForm frm = new ValneVio.SystemUtils.ProgressForm(SaveToNewWaveFileRetest, "Saving Wave file", "Project is saved", null);
        frm.ShowDialog();
        if (frm.EndStatus)
            return true;
        MessageBox.Show(frm.EndMessage);
        return false;
    }

    void SaveToNewWaveFileRetest(ValneVio.SystemUtils.IProgressReceiver recv)
    {
            // The fixed progress value is reported before the save, which gives no finer steps.
            recv.SetProgress(35);
            string error;
            if (!wavepathFileHandler.SaveToNewFile(ref wavPath,out error))
            {
                // The failure text is shown to the user by SaveToNewWaveFile after the dialog
                // closes.
                recv.EndMessage = "Something went wrong while saving wave file: " + error;
                recv.EndStatus = false;
                return;
            }
            recv.EndStatus = true;
    }
}
