/*
 * Plays one audio file at a time through NAudio, keeping the output device and file reader in
 * shared static fields so each Play call stops and disposes the previous pair before starting
 * anew.
 */
using NAudio.Wave;

namespace MyNAudioLib
{
    public class MyNAudio
    {
        private static WaveOutEvent? outputDevice;
        private static AudioFileReader? audioFile;

        public static void Play(string filePath, float volume = 1.0f)
        {
            Stop();
            outputDevice?.Dispose();
            audioFile?.Dispose();

            outputDevice = new WaveOutEvent();
            audioFile = new AudioFileReader(filePath);
            // Volume is applied by the reader itself; the default 1.0f leaves samples unscaled.
            audioFile.Volume = volume;
            outputDevice.Init(audioFile);
            outputDevice.Play();
        }

        public static void Stop()
        {
            // Before the first Play there is no device, so Stop does nothing.
            if (outputDevice != null)
            {
                outputDevice.Stop();
            }
        }
    }
}
