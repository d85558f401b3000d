namespace Fentevia.VCAppBase.Audio.PortAudio
{
    /// <summary>
    /// Host API types; the values are PortAudio's own.
    /// </summary>
    public enum PaHostApiTypeId
    {
        paASIO = 3,
        paWASAPI = 13,
    }
}
