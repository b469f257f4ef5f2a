// Globals is a static class that can be accessed from every other class
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Engine
{
    public static class Globals
    {
        /// <summary>
        /// These service fields start null, so each must be assigned before code reads it; for
        /// example, ScreenManager.Init calls Globals.Input.
        /// </summary>
        public static PhysicsSystem  Physics;
        public static Camera         Camera;
        public static GraphicsDeviceManager Graphics;
        public static ContentManager Content;
        public static InputSystem    Input;
        public static ScreenManager  ScreenManager;
        public static GameApp App;
        public static SoundManager Sound;
        public static Save Save;
        /// <summary>
        /// Multiplying a pixel value by this gives meters, e.g. 140 pixels * (1/70) = 2 meters.
        /// </summary>
        public const float toMeterRatio = Constants.InvPixelsPerMeter;
        /// <summary>
        /// This is the inverse of toMeterRatio, e.g. 2 meters * 70 = 140 pixels.
        /// </summary>
        public const float PhysicsToPixelRatio = Constants.PixelsPerMeter;
    }
}
