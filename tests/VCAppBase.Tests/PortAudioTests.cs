/*
 * Drives the portaudio scene through SceneTest's helpers. Each test writes a 440 Hz sine to
 * mic.raw, loads the scene and sends input lines, each of which runs a frame. It then checks the
 * screen lines, the PaAudioIO controller, the samples in speaker.raw, the logger and any wav
 * files. StartWithDevices and MicOff are the shared steps, and MicOff needs _audio, which
 * StartWithDevices or the test itself must set first. Tests that call Quit and load the scene
 * again in the same folder check that sliders, toggles and devices come back at the next start.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Fentevia.PitchShift;
using Fentevia.VCAppBase.Audio;
using Fentevia.VCAppBase.Audio.PortAudio;
using Fentevia.VCAppBase.Audio.PortAudio.WavIO;
using UnityEngine;
using VoiceChanger;
using Xunit;
using Logger = Fentevia.VCAppBase.Log.Logger;
using Object = UnityEngine.Object;

namespace VCAppBase.Tests
{
    /// <summary>
    /// The `portaudio` scene: the voice changer through PortAudio on the stand-in sound card.
    /// </summary>
    public class PortAudioTests : SceneTest
    {
        private IAudioController _audio;

        /// <summary>
        /// The scene with a 440 Hz sine in the capture file, the stand-in device chosen for input
        /// and output.
        /// </summary>
        private void StartWithDevices(double seconds = 3)
        {
            // At the 24000 Hz Rate, the default 3 s gives 72000 samples of amplitude 16000, stored
            // as 16-bit values.
            WriteRaw("mic.raw", Sine(440, seconds));
            Scenes.PortAudio();
            Load();
            Input("InputDropdown 1", "OutputDropdown 1");
            _audio = Object.FindObjectOfType<PaAudioIO>();
        }

        /// <summary>
        /// Stopping does not finish on the toggle's own frame. MicOff keeps running 0.02 s frames
        /// until IsRunning is false, and it fails the test after WaitFor's 5 s limit.
        /// </summary>
        private void MicOff()
        {
            Input("MicToggle off");
            Assert.True(WaitFor(() => !_audio.IsRunning));
        }

        private static bool Logged(string text)
        {
            return Logger.GetLog().Any(m => m.Text.StartsWith(text));
        }

        /// <summary>
        /// Pitch 1.5 moves 440 Hz to 660 Hz. So the audio from sample 12000 on, after the first
        /// half second of speaker.raw, must measure 640 to 680 Hz.
        /// </summary>
        [Fact]
        public void VoiceChangeShiftsTheMicrophoneToTheSpeakerAndMicOffClosesTheStream()
        {
            StartWithDevices();
            Input("PitchSlider 1.5", "MicToggle on");
            Assert.True(_audio.IsRunning);
            Input("wait 1");
            MicOff();

            // If the length is unchanged after 0.3 s more of frames, nothing writes to speaker.raw
            // once the mic is off.
            long length = new FileInfo("speaker.raw").Length;
            Input("wait 0.3");
            Assert.Equal(length, new FileInfo("speaker.raw").Length);
            Assert.Equal("Toggle MicToggle: off", Shown("MicToggle"));
            Assert.InRange(Frequency(ReadRaw("speaker.raw")[(Rate / 2)..]), 640, 680);
            // Before the pitch shifter's first output the speaker is silent: no raw voice.
            Assert.All(ReadRaw("speaker.raw")[..(Rate / 10)], x => Assert.Equal(0, x));

            // A stream destroyed while it plays is closed.
            Input("MicToggle on", "wait 0.3");
            // This destroys the PaStream component itself instead of toggling the mic, and the
            // same length check then shows that writing has stopped.
            Object.Destroy(Object.FindObjectOfType<PaStream>());
            length = new FileInfo("speaker.raw").Length;
            Input("wait 0.3");
            Assert.Equal(length, new FileInfo("speaker.raw").Length);
        }

        [Fact]
        public void HostApiChoiceRebuildsTheDeviceListsAndLocksWhileTheMicRuns()
        {
            StartWithDevices();
            Assert.Equal("Dropdown HostApiDropdown: 0 \"ALSA\" of [ALSA]", Shown("HostApiDropdown"));

            // Choosing the same host API again still rebuilds both device lists. Each list resets
            // to index 0 "NONE", even though StartWithDevices had picked "stub".
            Object.FindObjectOfType<PortAudioManager>().SetHostApi("ALSA");
            Assert.Equal("Dropdown InputDropdown: 0 \"NONE\" of [NONE, stub]", Shown("InputDropdown"));
            Assert.Equal("TMP_Dropdown OutputTMPDropdown: 0 \"NONE\" of [NONE, stub]", Shown("OutputTMPDropdown"));

            Input("InputDropdown 1", "OutputDropdown 1", "MicToggle on");
            Assert.EndsWith("(locked)", Shown("HostApiDropdown"));
            Assert.EndsWith("(locked)", Shown("HostApiTMPDropdown"));
            MicOff();
            Assert.DoesNotContain("locked", Shown("HostApiDropdown"));

            // Device selectors destroyed on a scene change no longer follow the manager.
            Input("InputTMPDropdown 1");
            // Once these two components are destroyed, another SetHostApi leaves InputDropdown and
            // InputTMPDropdown at index 1 instead of resetting them.
            Object.Destroy(Object.FindObjectOfType<DeviceSelectComponent>());
            Object.Destroy(Object.FindObjectOfType<DeviceSelector>());
            Object.FindObjectOfType<PortAudioManager>().SetHostApi("ALSA");
            Assert.StartsWith("Dropdown InputDropdown: 1", Shown("InputDropdown"));
            Assert.StartsWith("TMP_Dropdown InputTMPDropdown: 1", Shown("InputTMPDropdown"));
        }

        /// <summary>
        /// This test loads without StartWithDevices, so both devices start as "NONE". The status
        /// image is red while only the input is chosen, green once both are, and red again when the
        /// input goes back to index 0.
        /// </summary>
        [Fact]
        public void DeviceChoiceSetsTheDeviceAndStatusColourShowsTheListAndLocksWhileTheMicRuns()
        {
            WriteRaw("mic.raw", Sine(440, 3));
            Scenes.PortAudio();
            Load();
            _audio = Object.FindObjectOfType<PaAudioIO>();
            Assert.Equal("Dropdown InputDropdown: 0 \"NONE\" of [NONE, stub]", Shown("InputDropdown"));

            Input("InputDropdown 1");
            Assert.Equal("stub", _audio.GetInputDeviceName());
            Assert.StartsWith("Image StatusImage: " + Color.red + " at ", Shown("StatusImage"));
            Input("OutputDropdown 1");
            Assert.Equal("stub", _audio.GetOutputDeviceName());
            Assert.StartsWith("Image StatusImage: " + Color.green + " at ", Shown("StatusImage"));
            Input("InputDropdown 0");
            Assert.Equal("NONE", _audio.GetInputDeviceName());
            Assert.StartsWith("Image StatusImage: " + Color.red + " at ", Shown("StatusImage"));
            Input("InputTMPDropdown 1");
            Assert.Equal("stub", _audio.GetInputDeviceName());

            // The button logs a header and one line per device, beginning with its index, name and
            // channel count.
            Input("ShowDevicesButton");
            Assert.True(Logged("--- Input devices ---"));
            Assert.True(Logged("0, stub, 1-ch"));

            Input("MicToggle on");
            foreach (string name in new[] { "InputDropdown", "OutputDropdown", "InputTMPDropdown", "OutputTMPDropdown" })
            {
                Assert.EndsWith("(locked)", Shown(name));
            }
            MicOff();
            Assert.DoesNotContain("locked", Shown("InputTMPDropdown"));
        }

        [Fact]
        public void StatusLabelShowsReadyRunningAndIncorrectSettings()
        {
            StartWithDevices();
            string Status() => Shown("StatusLabel").Split('"')[1];
            Assert.Equal("Status: Ready to run", Status());
            Input("MicToggle on");
            Assert.Equal("Status: Running", Status());
            MicOff();
            Assert.Equal("Status: Ready to run", Status());
            // With the output back at "NONE" the mic cannot start: the toggle falls back to off
            // and the failure is logged.
            Input("OutputDropdown 0");
            Assert.Equal("Status: Incorrect device settings", Status());
            Input("MicToggle on");
            Assert.Equal("Toggle MicToggle: off", Shown("MicToggle"));
            Assert.True(Logged("Start Microphone is failed."));
        }

        [Fact]
        public void VolumeSliderScalesTheAudioAndTheLevelBarFollows()
        {
            StartWithDevices();
            // The bar's level is the number after " scale " on its screen line, parsed with the
            // invariant culture so a comma decimal separator cannot break it.
            float Level() => float.Parse(Shown("VolumeBar").Split(" scale ")[1], CultureInfo.InvariantCulture);
            Input("VolumeSlider 0.25", "MicToggle on", "wait 1");
            // The text shows 0.50 for a slider value of 0.25, while the gain used in the numbers
            // below is 0.25.
            Assert.Equal("TextMeshProUGUI VolumeText: \"0.50\"", Shown("VolumeText").Split(" RGBA")[0]);
            // Gain 0.25 takes the 16000 sine to 4000: a level of 10 log10(4000^2 / 2) / 90.3 = 0.77.
            float level = Level();
            Assert.InRange(level, 0.72, 0.81);
            // Silence lets the bar sink slowly, by 0.005 a frame.
            Input("VolumeSlider 0", "wait 0.5");
            // Half a second of silence must lower the level by 0.1 to 0.2, which at 0.005 a frame
            // is 20 to 40 frames.
            Assert.InRange(Level(), level - 0.2, level - 0.1);
            MicOff();
            Assert.Equal(0, Level());

            // A sine of 4000 has an RMS of 2828. The callbacks that come before the filter thread's
            // frame give silence, the first ones always, so the RMS is taken after them.
            float[] speaker = ReadRaw("speaker.raw")[(Rate / 10)..Rate];
            Assert.InRange(System.Math.Sqrt(speaker.Average(x => x * x)), 2600, 3100);
        }

        /// <summary>
        /// Only an output device is chosen. The samples have amplitude 0.5, so a speaker peak
        /// between 0.4 and 0.6 of 32767 means a value of 1.0 reaches the 16-bit file as full scale.
        /// At the default pitch the sine stays at 430 to 450 Hz.
        /// </summary>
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

        /// <summary>
        /// Quit ends the scene, and the reload in the same folder reads back what was saved. The
        /// input shows "stub" at index 1, the output is named "stub" and the status is ready.
        /// </summary>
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

        [Fact]
        public void PitchFormantPrecisionAndQualityReachTheFilterAndComeBackAtTheNextStart()
        {
            StartWithDevices();
            Input("PitchSlider 1.5", "FormantSlider 1.2", "PrecisionSlider 0.5", "MiddleQualityToggle on");
            Assert.Equal("Toggle HighQualityToggle: off", Shown("HighQualityToggle"));
            Assert.Equal("Toggle MiddleQualityToggle: on", Shown("MiddleQualityToggle"));
            var filter = Object.FindObjectOfType<PitchShiftFilter>();
            Assert.Equal((1.5f, 1.2f, 0.5f, (int)PitchShiftFilter.QualityEnum.Middle),
                (filter.GetPitch(), filter.GetFormant(), filter.GetPrecision(), filter.GetQuality()));

            // While the mic runs the quality toggles are locked, so LowQualityToggle on leaves the
            // filter at Middle. A QualityLock object appears on screen, and after MicOff Shown
            // returns null for it because no line carries that name.
            Input("MicToggle on");
            Assert.EndsWith("(locked)", Shown("LowQualityToggle"));
            Assert.NotNull(Shown("QualityLock"));
            Input("LowQualityToggle on");
            Assert.Equal((int)PitchShiftFilter.QualityEnum.Middle, filter.GetQuality());
            MicOff();
            Assert.Null(Shown("QualityLock"));
            Quit();

            Scenes.PortAudio();
            Load();
            Assert.StartsWith("Slider PitchSlider: 1.50", Shown("PitchSlider"));
            Assert.StartsWith("Slider FormantSlider: 1.20", Shown("FormantSlider"));
            Assert.StartsWith("Slider PrecisionSlider: 0.50", Shown("PrecisionSlider"));
            Assert.Equal("Toggle MiddleQualityToggle: on", Shown("MiddleQualityToggle"));
            Assert.Equal("Toggle HighQualityToggle: off", Shown("HighQualityToggle"));
            Assert.StartsWith("TextMeshProUGUI PitchText: \"1.50\"", Shown("PitchText"));
        }

        [Fact]
        public void RecordingIsRefusedWhileTheMicIsOffAndNumbersARepeatedName()
        {
            StartWithDevices();
            Input("RecordToggle on");
            Assert.Equal("Toggle RecordToggle: off", Shown("RecordToggle"));
            Assert.True(Logged("マイクボタンを押してから"));

            Input("PitchSlider 1.5", "RecordNameInput take", "SetNameButton", "MicToggle on", "wait 0.3");
            // The first take runs 0.5 s. Recording then starts again for 0.2 s under the same
            // name, so the second take is saved as "take (1).wav", and MicOff also switches the
            // toggle off.
            Input("RecordToggle on", "wait 0.5", "RecordToggle off", "RecordToggle on", "wait 0.2");
            MicOff();
            Assert.Equal("Toggle RecordToggle: off", Shown("RecordToggle"));

            // Wav data are shorts. The range of 9600 to 16800 samples brackets the 0.5 s first
            // take, and 640 to 680 Hz shows that it holds the pitch-shifted output, not the 440 Hz
            // input.
            float[] take = new Wav("wav/take.wav").GetData().Select(x => (float)x).ToArray();
            Assert.InRange(take.Length, Rate * 0.4, Rate * 0.7);
            Assert.InRange(Frequency(take), 640, 680);
            Assert.True(File.Exists("wav/take (1).wav"));

            // A name that is taken gets the time appended when it is set.
            Input("SetNameButton", "RecordFileInput other", "MicToggle on", "RecordToggle on", "RecordFileToggle on", "wait 0.2");
            MicOff();
            Assert.Single(Directory.GetFiles("wav", "take2*.wav"));
            Assert.True(new Wav("other.wav").Count > 0);
        }
    }
}
