using System;
using NAudio.Wave;

namespace NahimicSettingsWPFControls
{
    /// <summary>
    /// Plays one wave file on the default output. AudioStopped is raised when playback ends or is
    /// stopped, on the thread that created the player (the UI thread for a window).
    /// </summary>
    public class NahimicAudioPlayer
    {
        WaveOutEvent _output;
        WaveFileReader _reader;

        public event EventHandler AudioStopped;

        public void Load(string fileName)
        {
            Close();
            _reader = new WaveFileReader(fileName);
            _output = new WaveOutEvent();
            _output.PlaybackStopped += Output_PlaybackStopped;
            _output.Init(_reader);
        }

        public void Play()
        {
            if (_output != null)
            {
                _reader.Position = 0;
                _output.Play();
            }
        }

        public void Stop()
        {
            if (_output != null)
            {
                _output.Stop();
            }
        }

        void Output_PlaybackStopped(object sender, StoppedEventArgs e)
        {
            EventHandler handler = AudioStopped;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        void Close()
        {
            if (_output != null)
            {
                _output.PlaybackStopped -= Output_PlaybackStopped;
                _output.Dispose();
                _output = null;
            }
            if (_reader != null)
            {
                _reader.Dispose();
                _reader = null;
            }
        }
    }
}
