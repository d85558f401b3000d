/*
 * Contract for a switchable conversion filter that picks a character by index and sets a pitch
 * ratio.
 */
namespace Fentevia.VCAppBase.Filter
{
    public interface IConversionFilter
    {
        public bool IsActive { get; set; }

        public bool ChangeCharacter(int index, bool changeInNotRunning);
        public void SetPitchRatio(float ratio);
    }
}
