/*
 * Declares five playback mode values, numbered 0 to 4 in declaration order.
 */
namespace FenmeVex.View
{
    public enum PlayMode
    {
        PLAY_MODE_DEFAULT,
        PLAY_MODE_SINGLE,
        PLAY_MODE_LOOP,
        PLAY_MODE_RANDOM,
        PLAY_MODE_ORDER
    }
}
