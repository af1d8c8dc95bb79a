/*
 * Corner-rounding choices left, right, all or none, used by MyFrame.Corners.
 */
namespace LanviVio.Code
{
    public enum RoundedCorners
    {
        left,
        right,
        all,
        none
    }
}
