/*
 * Adapts Unity's built-in audio as an audio manager: input device names come from Unity's
 * microphone list, and no output names are offered. On Awake it logs the current DSP buffer
 * settings, then resets Unity's audio configuration so the DSP buffer holds ShiftLength samples at
 * _sampleRate.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Fentevia.VCAppBase.Audio.UnityAudio
{
    public class AudioConfig : AudioManagerBase
    {
        public override IReadOnlyCollection<string> InputDeviceNames => Microphone.devices;

        public override IReadOnlyCollection<string> OutputDeviceNames => null;

        protected override void Awake()
        {
            base.Awake();

            Debug.Log("シフト長 " + _shiftLength);

            AudioSettings.GetDSPBufferSize(out int bufferLength, out int numBuffers);

            Debug.Log(bufferLength);
            Debug.Log(numBuffers);

            AudioConfiguration config = AudioSettings.GetConfiguration();
            Debug.Log("Buffer size old: " + config.dspBufferSize);
            Debug.Log("Sample rate old: " + config.sampleRate);
            config.dspBufferSize = ShiftLength;
            config.sampleRate = _sampleRate;
            // AudioSettings.Reset restarts Unity's audio system with the new buffer size and
            // sample rate.
            AudioSettings.Reset(config);
        }
    }
}
