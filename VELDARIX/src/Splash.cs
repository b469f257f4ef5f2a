/*
 * Shows the splash texture and moves to the title screen after three seconds, or at once on any
 * button press.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Engine;
using Microsoft.Xna.Framework.Audio;

namespace VELDARIX
{
    class Splash : GuiScreen
    {
        private ScreenTexture _background;

        private ActionTimer _outTimer;

        public void OnTimerFinish()
        {
            //change to the title screen
            ToTitle();
        }

        public void OnTimerStart()
        {

        }

        public void ToTitle()
        {
            // Switches by the registered screen name "title".
            Globals.ScreenManager.SetScreen("title");
        }

        public Splash()
        {
            // Started in OnEnter and ticked only through Update; its finish callback calls
            // ToTitle.
            _outTimer = new ActionTimer(3.0f, OnTimerStart, OnTimerFinish);

            _background = new ScreenTexture("Textures\\splash", Vector2.Zero);
            _background.Position = new Vector2(0, 0);
            _sprites.Add(_background);
        }

        public override void OnEnter()
        {
            IsVisible = true;

            _outTimer.Start();
        }

        public override void Update(GameTime time)
        {
            _outTimer.Update(time);
        }

        /// <summary>
        /// Any button from any pad skips ahead.
        /// </summary>
        public override void onPressed(int idx, Engine.ButtonEventID btn)
        {
            ToTitle();
        }
    }
}
