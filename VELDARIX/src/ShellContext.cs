/*
 * Drives the front-end menus: entering registers five screens with the global screen manager and
 * opens the configured first one, Update and Draw forward to the manager, and leaving shuts it
 * down. Construction clears the player-to-character mapping, so a new selection starts empty.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Engine;

namespace VELDARIX
{
	internal class ShellContext : AbstractContext
	{
		SpriteBatch _spriteBatch;
		Texture2D _debugLine;
		SpriteFont _debugFont;

		public ShellContext(Microsoft.Xna.Framework.Content.ContentManager Content, GraphicsDevice GraphicsDevice)
		{
			_spriteBatch = new SpriteBatch(GraphicsDevice);
			_debugLine = Content.Load<Texture2D>("Textures\\hp-bar");
			_debugFont = Globals.Content.Load<SpriteFont>("Fonts\\timerFont");
            Common.PlayerToCharacter.Clear();
        }

		public void EnterContext()
		{
			Globals.ScreenManager.Init ();
			//load splash
			Globals.ScreenManager.AddScreen (new Splash ());
			Globals.ScreenManager.AddScreen (new Title ());
			Globals.ScreenManager.AddScreen (new CharacterSelect ());
			Globals.ScreenManager.AddScreen (new LevelSelect ());
			Globals.ScreenManager.AddScreen (new BattleReport ());

			Globals.ScreenManager.SetScreen (Common.FirstShellScreen);

		}

		public void LeaveContext()
		{
			Globals.ScreenManager.Shutdown ();
		}

		public void Update(GameTime time)
		{
			Globals.ScreenManager.Update (time);
		}

		/// <summary>
		/// Draws a 5x5 square centred on the mouse (origin 2.5, 2.5) with its coordinates in black
		/// 50 pixels up and left; it issues draws without Begin or End, so it must run between
		/// _spriteBatch.Begin and End.
		/// </summary>
		public void DrawCursorPos()
		{
			var tex_origin = new Vector2(2.5f, 2.5f);
			var pos = new Vector2(Mouse.GetState().X, Mouse.GetState().Y);
			_spriteBatch.Draw(_debugLine,
				pos,
				new Rectangle(0, 0, 5, 5),
				Color.White,
				0.0f,
				tex_origin,
				1.0f, SpriteEffects.None, 0.0f);

			var text = new HudText(_debugFont, pos - new Vector2(50.0f),
				string.Format("({0}, {1})", pos.X, pos.Y));
			text.Color = Color.Black;

			text.Draw(_spriteBatch);

		}
		public void Draw(GameTime time)
		{
			// One Begin/End pair wraps all screen drawing.
			_spriteBatch.Begin();

			Globals.ScreenManager.Draw(_spriteBatch);

			_spriteBatch.End ();
		}
    }
}
