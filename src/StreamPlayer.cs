/*
 * On start, logs the names of the input devices and opens a mono 16-bit stream on the first input
 * and first output device. The stream's callback copies each input block straight to the output.
 * The stream is closed when the component is disabled.
 */
using Fentevia.VCAppBase.Audio.PortAudio;
using UnityEngine;

public class StreamPlayer : MonoBehaviour
{
    private PaStreamOrg _stream = new PaStreamOrg();

    // Start is called before the first frame update
    void Start()
    {
        foreach(var x in PaStreamOrg.InDevices)
        {
            Debug.Log(x.Name);
        }
        
        StartRecording();
    }

    // Update is called once per frame
    void Update()
    {
      
    }

    // copy input buffer to output buffer directly. 
    public void StartRecording()
    {
        _stream.InputChannelCount = 1;
        _stream.OutputChannelCount = 1;
        _stream.SampleRate = 44100.0;
        _stream.SampleFormat = PaSampleFormat.Int16;
        _stream.ShiftLength = 10;

        // Index 0 is read without a check, so at least one input device and one output device must
        // be listed.
        _stream.SetInDevice(PaStreamOrg.InDevices[0]);
        _stream.SetOutDevice(PaStreamOrg.OutDevices[0]);
        
        // The scratch array is allocated once, at BufferSize shorts, and captured by the callback,
        // so every callback reuses it. frameCount shorts are copied in and then out, which with
        // one channel is one short per frame.
        var buffer = new short[_stream.BufferSize];
        // Returning Continue asks the stream to keep calling back for the next block.
        PaWrapper.PaStreamCallbackDelegate callback = (System.IntPtr input, System.IntPtr output, uint frameCount, ref PaStreamCallbackTimeInfo inTime, PaStreamCallbackFlags statusFlags, System.IntPtr userData) =>{
            System.Runtime.InteropServices.Marshal.Copy(input, buffer, 0, (int)frameCount);
            System.Runtime.InteropServices.Marshal.Copy(buffer, 0, output, (int)frameCount);
            return PaStreamCallbackResult.Continue;
        };
        
        _stream.Open(callback);
        _stream.Start();
    }

    private void OnDisable()
    {
       // OnDisable also runs before the component is destroyed, so the stream is closed in both
       // cases.
       _stream.Close();
    }
}
