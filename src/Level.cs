/*
 * Holds a single public integer, xp, and has no behaviour.
 */
namespace PRIRETRO
{
    public class Level
    {
        public int xp;
    }
}
