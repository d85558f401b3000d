/*
 * Runs the unity scene on a 440 Hz sine. It checks that the mic toggle starts and stops the audio,
 * that the unshifted sine reaches speaker.raw and take.wav, and that the chosen microphone comes
 * back after Quit and a reload.
 */
using System.IO;
using Fentevia.VCAppBase.Audio;
using Fentevia.VCAppBase.Audio.PortAudio.WavIO;
using System.Linq;
using VoiceChanger;
using Xunit;
using Object = UnityEngine.Object;

namespace VCAppBase.Tests
{
    /// <summary>
    /// The `unity` scene: the voice changer through Unity's audio.
    /// </summary>
    public class UnityAudioTests : SceneTest
    {
        [Fact]
        public void MicToggleStartsAndStopsTheMicrophoneAndTheSpeakerAndARecordingHoldTheInput()
        {
            WriteRaw("mic.raw", Sine(440, 3));
            Scenes.Unity();
            Load();
            IAudioController audio = Object.FindObjectOfType<IAudioController>();

            Input("InputTMPDropdown 1", "wait 0.2");
            Assert.Contains("Status: Ready to run", Shown("StatusLabel"));
            Input("MicToggle on");
            Assert.True(audio.IsRunning);
            // Turning the mic off also switches RecordFileToggle off, and WaitFor lets the audio
            // stop before the files are read.
            Input("RecordFileInput take", "RecordFileToggle on", "wait 1", "MicToggle off");
            Assert.True(WaitFor(() => !audio.IsRunning));
            Assert.Equal("Toggle RecordFileToggle: off", Shown("RecordFileToggle"));

            Assert.InRange(Frequency(ReadRaw("speaker.raw")), 430, 450);
            short[] recorded = new Wav("take.wav").GetData();
            // The recording must hold more than 12000 samples, half a second, out of about one
            // second recorded.
            Assert.True(recorded.Length > Rate / 2);
            Assert.InRange(Frequency(recorded.Select(x => (float)x).ToArray()), 430, 450);
            Quit();

            // The chosen microphone comes back at the next start.
            Scenes.Unity();
            Load();
            Assert.Equal("TMP_Dropdown InputTMPDropdown: 1 \"Stub Microphone\" of [NONE, Stub Microphone]", Shown("InputTMPDropdown"));
            Assert.Contains("Status: Ready to run", Shown("StatusLabel"));
        }
    }
}
