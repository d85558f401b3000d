/*
 * Names the parts of a color scheme, with fixed values 0 to 4.
 */
namespace Fentevia.VCAppBase.UI.ColorScheme
{
    public enum ColorTarget
    {
        OuterFrame = 0,
        BackGround = 1,
        Outline = 2,
        Base = 3,
        Selected = 4,
    }
}
