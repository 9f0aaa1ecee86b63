// Stand-in for NAudio's wave input (NAudio.Wave), used on builds that are not on Windows, where the real
// one needs winmm.dll. Only the members that AuraPlugin calls: a present microphone that records in the
// format it is given until it is disposed.
using System;

namespace NAudio.Wave
{
    public class WaveFormat
    {
        public WaveFormat(int rate, int channels)
        {
            if (rate <= 0 || channels <= 0)
            {
                throw new ArgumentOutOfRangeException(rate <= 0 ? nameof(rate) : nameof(channels));
            }
            SampleRate = rate;
            Channels = channels;
        }

        public int SampleRate { get; }
        public int Channels { get; }
    }

    public class WaveInEvent : IDisposable
    {
        private bool recording;

        public WaveFormat WaveFormat { get; set; } = new WaveFormat(8000, 1);

        public void StartRecording()
        {
            if (recording)
            {
                throw new InvalidOperationException("Already recording");
            }
            recording = true;
        }

        public void Dispose()
        {
            recording = false;
        }
    }
}
