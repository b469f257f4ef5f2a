/*
 * Runs one match. It owns the rendering resources, loads a level from a text file when entered,
 * steps physics and the level while unpaused, and draws the scene through a bloom pass.
 * EnterContext must run before Update or Draw, because CurrentLevel is only set by LoadLevel.
 * LeaveContext resets the shared physics, input and screen managers. Pausing switches the engine
 * screen to "Pause" and freezes both physics and level updates.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace VELDARIX
{
    public class GameContext : Engine.AbstractContext
    {
        private SpriteBatch spriteBatch;
        private Effect _fadeAllEffect;
        private VELDARIX.Effects.BloomPass _bloomPass;
        private bool _paused;

        public GameContext(ContentManager Content, GraphicsDevice GraphicsDevice)
        {
            _bloomPass = new Effects.BloomPass(0.7f, 1.5f, 1.0f, 0.8f, 1f, 1f);
            _bloomPass.Init(Content, GraphicsDevice);

            spriteBatch = new SpriteBatch(GraphicsDevice);
            _fadeAllEffect = Content.Load<Effect>(@"Shaders\Desaturate");
        }

        public void EnterContext()
        {
            Engine.Globals.ScreenManager.Init();
            Engine.Globals.Input.registerComponent(new DebugInputComponent());
            Engine.Globals.ScreenManager.AddScreen(new Pause(this));
            LoadLevel(Common.CurLevel);
        }

        private void LoadLevel(string level)
        {
            // Physics is cleared before the new Level creates its walls, players and hazards, so
            // bodies from a previous level do not linger.
            Engine.Globals.Physics.Reset();

            if (Constants.SkipShell)
            {
                // Without the shell, pad i is wired to player i and player i to character type i.
                // With NumDebugPlayers set to 2, players 0 and 1 get the first two PlayerTypes
                // values.
                for (int i = 0; i < Constants.NumDebugPlayers; i++)
                {
                    // in a full game, this is done by Shell
                    Common.PhysToPlayer[i] = i;
                    Common.PlayerToCharacter[i] = (Common.PlayerTypes)i;
                }
            }

            LevelReader level_reader;

            using (Stream level_stream = 
                TitleContainer.OpenStream(string.Format("Content/Level/{0}.txt", level)))
            {
                level_reader = new LevelReader(level_stream);
            }

            CurrentLevel = new Level(level_reader, this);
        }

        public void OnLevelFinished()
        {
            if (Constants.SkipShell)
            {
                // re-initialize the player list and level
                Common.PlayerToCharacter.Clear();
                // Emptying PlayerToCharacter lets LoadLevel's debug loop rebuild it. When
                // SkipShell is false, this call has no effect.
                LoadLevel(Common.CurLevel);
            }
        }

        public void LeaveContext()
        {
            Engine.Globals.Physics.Reset();
            Engine.Globals.Input.Shutdown();
            // _paused is then cleared directly, not through Paused, so leaving makes no SetScreen
            // call on the screen manager that was just shut down.
            Engine.Globals.ScreenManager.Shutdown();

            // this is hunky-dory when we come back in, assuming
            // we're paused
            _paused = false;
        }

        public bool Paused
        {
            get
            {
                return _paused;
            }

            // The screen changes only on a real transition; setting Paused to its current value
            // just stores it again.
            set
            {
                // We just got paused.  Set the pause screen.
                if (value == true && _paused == false)
                {
                    Engine.Globals.ScreenManager.SetScreen("Pause");
                }
                // We just got unpaused
                else if (value == false && _paused == true)
                {
                    Engine.Globals.ScreenManager.SetScreen("");
                }

                _paused = value;
            }
        }

        public void TogglePause()
        {
            Paused = !Paused;
        }

        public void Update(GameTime time)
        {
            // While paused, neither physics nor the level advances, so Level.ElapsedTime and every
            // spawn and drain timer stop too.
            if (!Paused)
            {
                Engine.Globals.Physics.Update(time);
                CurrentLevel.Update(time);
            }
        }

        public void Draw(GameTime time)
        {
            Effect posteff = null;

            if (Constants.DebugPhysics)
            {
                posteff = _fadeAllEffect;
                // In DebugPhysics mode, every sprite in the batch goes through the desaturate
                // shader with desaturationValue 0. The physics debug shapes are drawn after the
                // bloom pass ends.
                posteff.Parameters["desaturationValue"].SetValue(0.0f);
            }

            _bloomPass.BeginPass();
            
            spriteBatch.Begin(
                SpriteSortMode.Deferred,
                BlendState.AlphaBlend,
                null, null, null, posteff);

            CurrentLevel.Draw(spriteBatch);
            // Screens are drawn in the same batch after the level, and Deferred sorting keeps
            // submission order, so the pause screen lands on top.
            Engine.Globals.ScreenManager.Draw(spriteBatch);

            spriteBatch.End();

            _bloomPass.Draw();
            _bloomPass.EndPass();

            if (Constants.DebugPhysics)
            {
                Engine.Globals.Physics.DrawDebug();
            }
        }

        public Level CurrentLevel
        {
            get;
            private set;
        }
    }
}
