/*
 * Pause menu screen for a game context, showing a title, instructions and two entries with a
 * cursor that moves between them and acts on button A. OnEnter resets the cursor to the return
 * entry and shows the screen, and OnExit hides it. "return to game" clears the context's Paused
 * flag, and "quit" switches the app to the shell context.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Engine;

using System.Linq;

namespace VELDARIX
{
    class Pause : GuiScreen
    {
        public Pause(GameContext context)
        {
            _context = context;

            SpriteFont font = Globals.Content.Load<SpriteFont>("Fonts\\timerFont");
            _title = new HudText(font, new Vector2(500,266), "Pause");
            _title.Scale = 3;

            _returnToGame = new HudText(font, new Vector2(510, 380), "Return To Game");            
            _quit = new HudText(font, new Vector2(580, 430), "Quit");

            _unPause = new Selection(new Vector2(770, 370), "return to game");

            Selection quit = new Selection(new Vector2(660, 420), "quit");

            // Moving down from either entry leads to the other, so the cursor wraps between the
            // two.
            _unPause.LinkDown(quit);
            quit.LinkDown(_unPause);

            _sprites.Add(new ScreenTexture("Textures\\Pause", Vector2.Zero));
            _sprites.Add(new ScreenTexture("Textures\\Instructions", new Vector2(150,266)));

            // The cursor texture is added to _sprites so that base.Draw renders it; the text is
            // drawn afterwards, on top.
            _sprites.Add(_cursor.Texture);
        }

        public override void OnEnter()
        {
            _cursor.CurrentSelection = _unPause;

            base.IsVisible = true;
        }

        public override void Draw(SpriteBatch batch)
        {
            base.Draw(batch);

            _title.Draw(batch);
            _returnToGame.Draw(batch);
            _quit.Draw(batch);
        }
       
        public override void OnExit()
        {
            base.IsVisible = false;
        }

        public override void onPressed(int idx, ButtonEventID btn)
        {
            // Input from any index that has no entry in Common.PhysToPlayer is ignored.
            if (!Common.PhysToPlayer.Keys.Contains(idx))
                return;

            // When the cursor returns false, only the hover sound plays; an action runs only on a
            // true result with button A.
            if (!_cursor.onButtonEvent(btn))
            {
                Globals.Sound.PlaySound("hover");
                return;
            }

            if (btn == ButtonEventID.btn_A)
            {
                Globals.Sound.PlaySound("click", 0.5f);

                // The cases match the Selection names, not the displayed text.
                switch (_cursor.CurrentSelection.Name)
                {
                    case "return to game":
                        _context.Paused = false;
                        break;
                    case "quit":
                        Common.FirstShellScreen = "Title";
                        Globals.App.SetContext("shell");
                        break;
                }
            }
        }

        // buttons
        private HudText _title;
        private HudText _returnToGame;
        private HudText _quit;
        private Selection _unPause;

        private VELDARIXCursor _cursor = new VELDARIXCursor();

        private GameContext _context;

        
    }
}
