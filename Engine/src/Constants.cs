namespace Engine
{
    // These constants can be accessed globally without instantiating
    // the Constant object. Used for constants that would clutter up a 
    // given class but are necessary for multiple components.
    public static class Constants
    {
        /// <summary>
        /// Controller indices passed with button events are expected to fall in 0 to 3.
        /// </summary>
        public const int NumControllers = 4;
        public const float PixelsPerMeter = 70;
        /// <summary>
        /// This converts pixels to physics meters. With 70 pixels per meter, 140 pixels is 2
        /// meters.
        /// </summary>
        public const float InvPixelsPerMeter = 1 / PixelsPerMeter;
    }
}
