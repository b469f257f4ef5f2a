/*
 * Runs the level choice screen: four level tiles in a 2×2 grid, a cursor to move between them,
 * gray blockers over three of them in trial mode, and popups for loading and for purchase denial.
 * When player 0 presses A on an allowed level, the loading popup shows and the level name goes
 * into Common.CurLevel. A short timer is then started, and its callback switches the app to the
 * game. While that timer is active all input is ignored. In trial mode only razzle can be started,
 * and choosing another level opens the marketplace or the need-live popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Engine;

namespace VELDARIX
{
    class LevelSelect : GuiScreen
    {
        VELDARIXCursor _cursor = new VELDARIXCursor();

        class LevelSelection
        {
            public ScreenTexture image;
            public ScreenTexture text;
            public string level_name;
        }
        List< LevelSelection > _selections = new List<LevelSelection>();
        ScreenTexture _background;
        List<ScreenTexture> _levelBlockers;

        ScreenTexture _needLive;
        ScreenTexture _loadingLevel;

        ActionTimer _startLevelTimer;

        /// <summary>
        /// Adds the tile image and its centred title, placed 317, 188 from the tile's corner; both
        /// go into _sprites, so they draw in that order.
        /// </summary>
        private void _addLevelSelection(string name, string lvl_img, string lvl_text, Vector2 pos)
        {
            LevelSelection sel = new LevelSelection();
            sel.image = new ScreenTexture( lvl_img, pos );
            _sprites.Add( sel.image );

            sel.text = new ScreenTexture( lvl_text, pos + new Vector2(317, 188) );
            sel.text.Origin = new Vector2( sel.text.Width / 2, sel.text.Height / 2 );
            _sprites.Add( sel.text );

            sel.level_name = name;

            _selections.Add( sel );
        }

        public LevelSelect()
        {
            _background = new ScreenTexture( @"Textures\level-select-bg", new Vector2(0, 0) );
            _sprites.Add( _background );

            _addLevelSelection("razzle", @"Textures\level-razzle",  @"Textures\title-razzle",  new Vector2(0, 0));
            _addLevelSelection("lucky",  @"Textures\level-lucky",   @"Textures\title-lucky",   new Vector2(640, 0));
            _addLevelSelection("puddles",@"Textures\level-puddles", @"Textures\title-puddles", new Vector2(0, 360));
            // The tiles split the screen into four 640 by 360 quadrants.
            _addLevelSelection("teddy",  @"Textures\level-teddy",   @"Textures\title-teddy",   new Vector2(640, 360));

            _levelBlockers = new List<ScreenTexture>();
            // Gray covers for the three levels other than razzle; Update shows them only in trial
            // mode.
            _levelBlockers.Add( new ScreenTexture( @"Textures\level-lucky_gray",  new Vector2(640, 0) ) );
            _levelBlockers.Add( new ScreenTexture( @"Textures\level-puddles_gray", new Vector2(0, 360) ) );
            _levelBlockers.Add( new ScreenTexture( @"Textures\level-teddy_gray",  new Vector2(640, 360) ) );

            Selection razzle = new Selection( new Vector2(400, 230), "razzle" );
            Selection lucky = new Selection( new Vector2(1083, 241), "lucky" );
            Selection puddles = new Selection( new Vector2(402, 592), "puddles" );
            Selection teddy = new Selection( new Vector2(1083, 592), "teddy" );

            foreach( var blocker in _levelBlockers)
                _sprites.Add( blocker );

            _needLive = new ScreenTexture( @"Textures\needlive", new Vector2( 440, 200 ) );
            _sprites.Add( _needLive );

            // Both left and right from razzle lead to lucky and both up and down lead to puddles,
            // so moves wrap within the 2×2 grid.
            razzle .LinkRight(lucky);   razzle .LinkLeft(lucky);     razzle.LinkDown(puddles);    razzle.LinkUp(puddles);
            puddles.LinkRight(teddy);   puddles.LinkLeft(teddy);
            teddy .LinkUp(lucky);       teddy .LinkDown(lucky);

            _cursor.CurrentSelection = razzle;
            _sprites.Add( _cursor.Texture );

            _loadingLevel = new ScreenTexture( @"Textures\loadpopup", new Vector2( 472, 250 ) );
            // Added last so the loading popup draws over everything, including the cursor.
            _sprites.Add( _loadingLevel );
        }

        public override void OnEnter()
        {
            IsVisible = true;

            _selections.Clear();
            _needLive.IsVisible = false;
            _loadingLevel.IsVisible = false;

            // A fresh timer on each entry with startLevel as its callback; it runs only after
            // Start is called in onPressed.
            _startLevelTimer = new ActionTimer( 0.5f, null, startLevel );
        }

        public override void Update( GameTime time )
        {
            foreach( var blocker in _levelBlockers )
            {
                // Rechecked every frame, so the blockers follow trial status without the screen
                // being re-entered.
                blocker.IsVisible = Guide.IsTrialMode;
            }            

            _startLevelTimer.Update( time );
        }

        private void startLevel()
        {
            Globals.App.SetContext( "game" );
        }

        // Returns true if the specified player has the rights to purchase content, otherwise false.
        private bool CanPurchaseContent( PlayerIndex player )
        {
            // If the Gamer is null then they are not signed in on the system.
            SignedInGamer gamer = Gamer.SignedInGamers[player];
            return gamer != null && gamer.Privileges.AllowPurchaseContent;
        }

        public override void onPressed( int idx, ButtonEventID btn )
        {
            // Input from unmapped devices is ignored, as is any input while the start timer runs,
            // so a second choice cannot follow the first.
            if( !Common.PhysToPlayer.Keys.Contains( idx ) || _startLevelTimer.IsActive ) return;

            int player = Common.PhysToPlayer[idx];

            // only local player (for now) 
            if( player != 0 ) return;

            // player one chooses level
            if( _needLive.IsVisible )
            {
                // While the popup is up it swallows every press, and only B closes it.
                if( btn == ButtonEventID.btn_B )
                {
                    _needLive.IsVisible = false;
                    
                }

                return;
            }

            if( !_cursor.onButtonEvent( btn ) )
            {
                Globals.Sound.PlaySound( "hover" );
                return;
            }

            if( btn == ButtonEventID.btn_A )
            {                
                // Outside trial mode any level can start; in trial mode only razzle can.
                if( (Guide.IsTrialMode && _cursor.CurrentSelection.Name == "razzle") ||
                    !Guide.IsTrialMode )
                {
                    _loadingLevel.IsVisible = true;
                    Globals.Sound.PlaySound( "click", 0.5f, 0 );

                    // Common.CurLevel receives the Selection name, e.g. puddles.
                    Common.CurLevel = _cursor.CurrentSelection.Name;
                    _startLevelTimer.Start();
                }
                else // trial mode
                {
                    // The physical device index is cast to PlayerIndex to find the signed-in gamer
                    // on that controller.
                    if( CanPurchaseContent( (PlayerIndex)idx ) )
                    {
                        Guide.ShowMarketplace( (PlayerIndex)idx );
                    }
                    else
                    {
                        _needLive.IsVisible = true;
                    }
                }
            }
            else if( btn == ButtonEventID.btn_B )
            {
                Globals.Sound.PlaySound( "click", 0.5f, 0 );
                // B backs out to character select.
                Globals.ScreenManager.SetScreen( "characterselect" );
            }
        }
    }
}
