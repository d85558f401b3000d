using UnityEngine;
using Fentevia.VCAppBase.Audio.PortAudio;

/// <summary>
/// Input-only stream; each instance is told apart by Id in the log messages.
/// </summary>
public class StreamRecorder : MonoBehaviour
{
    public int Id;
    /// <summary>
    /// -1 until a device is chosen from PaStreamOrg.InDevices.
    /// </summary>
    [HideInInspector] [SerializeField] public int SelectedDeviceIndex = -1;
    [HideInInspector] [SerializeField] public int InCh = -1;
    [HideInInspector] [SerializeField] public int SampleRate = 44100;
    public uint ShiftLength = 10;
    public long BufferSize { get { return _stream.BufferSize; } }

    PaStreamOrg _stream = new PaStreamOrg();

    // Start is called before the first frame update
    void Start()
    {
    }

    /// <summary>
    /// Check ability ,set paramater and start. note: this funcion is sinlge id open. 
    /// Use in the other class. 
    /// Do not call in Start() or ELSEWHERE.  
    /// </summary>
    public bool OpenDevice(PaWrapper.PaStreamCallbackDelegate callback)
    {
        // Parameters are applied and checked before Open. If the combination is not accepted,
        // nothing is opened.
        if (!SetParam())
        {
            Debug.Log("Paramter is not supported in " + Id);
            return false;
        }

        var err = _stream.Open(callback);
        if (err != PaError.OK)
        {
            Debug.Log("Can not Open device: " + err);
            return false;
        }

        // Returns false at the first step that fails, and the PortAudio error goes to the log.
        err = _stream.Start();
        if (err != PaError.OK)
        {
            Debug.Log("Can not Start device: " + err);
            return false;
        }

        Debug.Log("Start device " + Id);
        return true;
    }

    /// <summary>
    /// Set Paramter to stream. if failure occurs, return false;
    /// </summary>
    public bool SetParam()
    {
        /* check device list, if no device occured("SelectedDeviceIndex" is not set.), return false. */
        if (SelectedDeviceIndex < 0 || SelectedDeviceIndex >= PaStreamOrg.InDevices.Count)
        {
            return false;
        }
        _stream.SetInDevice(PaStreamOrg.InDevices[SelectedDeviceIndex]);
        _stream.InputChannelCount = InCh;
        // Zero output channels make this a capture-only stream.
        _stream.OutputChannelCount = 0;
        _stream.SampleRate = SampleRate;
        _stream.ShiftLength = ShiftLength;
        _stream.SampleFormat = PaSampleFormat.Int16;

        // Gives the stream's own check of the values just set.
        return _stream.IsSupported;
    }

    public void Stop()
    {
        _stream.Stop();
    }

    public void Close()
    {
        _stream.Close();
    }

    /// <summary>
    /// Releases the device on disable even if Close was never called.
    /// </summary>
    private void OnDisable()
    {
        _stream.Close();
    }
}
