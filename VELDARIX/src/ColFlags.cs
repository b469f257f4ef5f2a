/*
 * Collision group bits; each nonzero value is a distinct power of two, so they combine into masks
 * with OR.
 */
namespace VELDARIX
{
    public static class ColFlags
    {
        public static int cf_None = 0;
        public static int cf_Platforms = 2;
        public static int cf_Monsters = 4;
        public static int cf_Players = 8;
        public static int cf_Wall = 16; 
    }
}
