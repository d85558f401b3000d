/*
 * Contract for a filter that can be switched on and off, initialized, and run over a float sample
 * buffer.
 */
namespace Fentevia.VCAppBase.Filter
{
    public interface IAudioFilter
    {
        public bool IsActive { get; set; }

        public void Initialize();
        public void FilterProcess(float[] data);
    }
}
