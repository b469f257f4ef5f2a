/*
 * Holds the game's tunable values as mutable static fields that are read at run time. GameContext
 * reads SkipShell and NumDebugPlayers to fill in character choices itself, and DebugPhysics to
 * switch on the debug view. Level uses GroundFriction for its walls, ground and ceiling.
 */
namespace VELDARIX
{
    static class Constants
    {
        /**
         *  THis is for debugging
         */
        public static int NumDebugPlayers = 0;

        /**
         * Constants for balancing play
         */      
        public static float PlayerHeight = .1f;  // beta
        public static float PlayerWidth = 1.5f;  // beta
        public static float PlayerAcceleration = 10f; 
        public static float PlayerDeacceleration = 2f;
        public static float PlayerMaxSpeed = 5f;
        public static float PlayerJumpAccel = 50f;
        public static float PlayerJumpMovementPenalty = 1.2f;
        public static int PlayerOnPlayerDamage = 10;

        public static float Gravity = -45f;
        public static float GroundFriction = 5f;

        public static bool  DebugPhysics = false;
        public static string StartingLvl = "puddles"; // beta

        public static bool SkipShell = false; // beta
    }
}
