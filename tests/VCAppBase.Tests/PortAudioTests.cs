using System.Linq;
using Fentevia.VCAppBase.Audio;
using Fentevia.VCAppBase.Audio.PortAudio;
using VoiceChanger;
using Xunit;
using Object = UnityEngine.Object;

namespace VCAppBase.Tests
{
    /// <summary>
    /// The `portaudio` scene: the voice changer through PortAudio on the stand-in sound card.
    /// </summary>
    public class PortAudioTests : SceneTest
    {
        [Fact]
        public void PlayWavRunsTheRecordingThroughTheFiltersToTheSpeaker()
        {
            Scenes.PortAudio();
            Load();
            Input("OutputDropdown 1");
            IAudioController audio = Object.FindObjectOfType<PaAudioIO>();

            Assert.True(audio.PlayWav(Sine(440, 1, Rate, 0.5)));
            Input("wait 1.5");
            audio.Stop();

            float[] speaker = ReadRaw("speaker.raw");
            Assert.InRange(Frequency(speaker), 430, 450);
            Assert.InRange(speaker.Max(), 0.4 * 32767, 0.6 * 32767);
        }

        [Fact]
        public void TheChosenDeviceComesBackByItsCleanNameAtTheNextStart()
        {
            Scenes.PortAudio();
            Load();
            Input("InputDropdown 1", "OutputDropdown 1");
            Quit();

            Scenes.PortAudio();
            Load();
            Assert.Equal("Dropdown InputDropdown: 1 \"stub\" of [NONE, stub]", Shown("InputDropdown"));
            Assert.Equal("stub", Object.FindObjectOfType<PaAudioIO>().GetOutputDeviceName());
            Assert.Equal("TextMeshProUGUI StatusLabel: \"Status: Ready to run\" RGBA(1.000, 1.000, 1.000, 1.000)", Shown("StatusLabel"));
        }
    }
}
