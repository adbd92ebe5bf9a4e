using System.Windows.Controls;

namespace SonicRadar3
{
    /// <summary>
    /// Audio player slot of the main window. It plays nothing; the main window stops it when
    /// leaving preview and on closing.
    /// </summary>
    public class AudioPlayerControl : UserControl
    {
        public void StopAudioPlayer()
        {
        }

        public void Uninit()
        {
        }
    }
}
