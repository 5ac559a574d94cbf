/*
 * Declares nine whiteboard colours: four base and light pairs, followed by White.
 */
namespace FenmeVex.View
{
    public enum WhiteboardColorType
    {
        Yellow,
        LightYellow,
        Black,
        LightBlack,
        Blue,
        LightBlue,
        Red,
        LightRed,
        White
    }
}
