/*
 * Holds a screen count that starts at one rather than zero.
 */
namespace VellaLix.Service.Types
{
    public class ScreenCountCofig
    {
        public int screenNum = 1;
    }
}
