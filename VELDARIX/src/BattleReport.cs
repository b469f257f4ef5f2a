/*
 * Shows the post-battle results screen: the last winner's portrait, rank and survival time, a
 * top-three table of survival times merged with saved scores, and a four-item menu to replay or
 * leave. OnEnter seeds the score list with the winner's time and two zeros, then starts an
 * asynchronous save read. The read's callback merges the saved scores, displays the table and sets
 * the state to Saving. The next Update writes the top three back and moves to Idle, so _curState
 * is the shared hand-off from the read callback to the update loop.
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
    public class Rank
    {
        public string rank;
        public float threshold;
    }

    /// <summary>
    /// Result of the last battle, read through Common.LastWinner: player_idx picks the portrait via
    /// Common.PlayerToCharacter, rank supplies the rank text, and survival_time becomes both the
    /// displayed time and the new candidate high score.
    /// </summary>
    public class WinnerInfo
    {
        public int          player_idx;
        public Rank         rank;
        public TimeSpan     survival_time;
    }

    class BattleReport : GuiScreen
    {
        Selection      _retry;

        VELDARIXCursor      _cursor = new VELDARIXCursor();
        List<ScreenTexture> _winnerTex = new List<ScreenTexture>();

        HudText _rank;
        HudText _survivalTime;
        List<HudText> _highScores = new List<HudText>();

        /// <summary>
        /// Survival times in seconds; rebuilt in OnEnter, extended by the read callback and sorted
        /// descending, and its first three entries are shown and saved.
        /// </summary>
        List<float> _scores;

        private enum State
        {
            DisplayingScores, Saving, Idle
        }

        /// <summary>
        /// DisplayingScores while waiting for the save read, Saving once scores are merged and
        /// ready to write, Idle after the write has been started.
        /// </summary>
        private State _curState;

        private bool DisplayingScores { get; set; }

        public BattleReport()
        {
            SpriteFont font = Globals.Content.Load<SpriteFont>( @"Fonts\timerFont" );

            _rank = new HudText( font, new Vector2( 635, 266 ) );
            _survivalTime = new HudText( font, new Vector2( 635, 371 ) );
            // Three high-score rows 50 pixels apart; _setHighScores fills them in order from the
            // sorted list, so the row count sets how many scores are shown.
            _highScores.Add( new HudText( font, new Vector2( 635, 490 ) ) );
            _highScores.Add( new HudText( font, new Vector2( 635, 540 ) ) );
            _highScores.Add( new HudText( font, new Vector2( 635, 590 ) ) );

            foreach( var text in _highScores )
                text.Color = Color.Black;

            _retry = new Selection( new Vector2( 1000, 210 ), "play again" );
            Selection mainMenu = new Selection( new Vector2( 1000, 330), "main menu" );
            Selection charSelect = new Selection( new Vector2( 1000, 460 ), "character select" );
            Selection levelSelect = new Selection( new Vector2( 1000, 570 ), "level select" );

            // The four menu items form a vertical ring: moving down from level select wraps back
            // to play again.
            _retry.LinkDown( mainMenu );
            mainMenu.LinkDown( charSelect );
            charSelect.LinkDown( levelSelect );
            levelSelect.LinkDown( _retry );

            _sprites.Add( new ScreenTexture( @"Textures\Battle Report", Vector2.Zero ) );
            _sprites.Add( _cursor.Texture );

            Vector2 pos = new Vector2( 221, 271 );

            ScreenTexture tex;
            // One winner portrait per character type 0 to 3, all at the same position; the index
            // in _winnerTex equals the PlayerTypes value, which OnEnter relies on to show only the
            // winner's.
            foreach( var idx in Enumerable.Range( 0, 4 ) )
            {
                tex = new ScreenTexture( @"Textures\win_" + ( (Common.PlayerTypes)idx ).ToString(), pos );
                _winnerTex.Add( tex );
                _sprites.Add( tex );
            }
        }

        /// <summary>
        /// Called when the save read finishes; with a null result the table is still filled from
        /// the seeded entries.
        /// </summary>
        private void _finishedReadCallback( object obj )
        {
            if( obj != null )
            {
                SaveGameData data = (SaveGameData)obj;
                _scores.Add( data.first_highscore );
                _scores.Add( data.second_highscore );
                _scores.Add( data.third_highscore );
            }
            
            _setHighScores();
        }

        private void _setHighScores()
        {
            // Sort then Reverse gives descending order. Example: winner 95 s, saved 120, 80, 60
            // gives [95,0,0,120,80,60], then [120,95,80,60,0,0], shown as 02:00, 01:35, 01:20.
            _scores.Sort();
            _scores.Reverse();

            _rank.Text = Common.LastWinner.rank.rank;
            _rank.Color = Color.Black;

            TimeSpan time = Common.LastWinner.survival_time;
            _survivalTime.Text = string.Format( "{0:d2}:{1:d2}", time.Minutes, time.Seconds );            
            _survivalTime.Color = Color.Black;

            TimeSpan scoreAsTime;
            foreach( int idx in Enumerable.Range(0, _highScores.Count) )
            {
                // The int cast drops the fractional part of each score before it is formatted as
                // mm:ss.
                scoreAsTime = new TimeSpan( 0, 0, (int)_scores[idx] );
                _highScores[idx].Text = string.Format( "{0:d2}:{1:d2}", scoreAsTime.Minutes, scoreAsTime.Seconds );
            }

            // The write itself is left to Update.
            _curState = State.Saving;
        }

        public override void OnEnter()
        {
            Globals.Sound.StopMusic();
            Globals.Sound.PlayMusic( "shell_music" );

            _cursor.CurrentSelection = _retry;
            IsVisible = true;
            _curState = State.DisplayingScores;

            // Maps the winning player slot to its character so the matching portrait can be shown.
            Common.PlayerTypes pic = Common.PlayerToCharacter[Common.LastWinner.player_idx];

            foreach( var tex in _winnerTex )
                tex.IsVisible = false;

            _winnerTex[(int)pic].IsVisible = true;

            // The winner's time plus two zero placeholders give at least three entries for
            // _setHighScores and Update even if the read returns nothing.
            _scores = new List<float>();
            _scores.Add( (float)Common.LastWinner.survival_time.TotalSeconds );
            _scores.Add( 0.0f );
            _scores.Add( 0.0f );

            // The score rows stay empty until _finishedReadCallback runs.
            Globals.Save.StartRead( _finishedReadCallback, typeof(SaveGameData) );
        }

        public override void Update( GameTime time )
        {
            // Runs once after the scores are merged; the first three sorted entries become the
            // saved table, and switching to Idle keeps later frames from saving again.
            if( _curState == State.Saving )
            {
                SaveGameData data = new SaveGameData();
                data.first_highscore = _scores[0];
                data.second_highscore = _scores[1];
                data.third_highscore = _scores[2];
                Globals.Save.StartSave( data, typeof(SaveGameData) );
                _curState = State.Idle;
            }
        }

        public override void Draw( SpriteBatch batch )
        {
            base.Draw( batch );

            _rank.Draw( batch );
            _survivalTime.Draw( batch );

            foreach( var text in _highScores )
                text.Draw( batch );
        }

        public override void OnExit()
        {
            IsVisible = false;
        }

        public override void onPressed( int idx, ButtonEventID btn )
        {
            // Presses from devices not mapped to a player are ignored.
            if( !Common.PhysToPlayer.Keys.Contains( idx ) ) return;

            int player = Common.PhysToPlayer[idx];

            // only local player (for now) 
            if( player != 0 ) return;

            // When the cursor returns false for the button, only the hover sound plays and the
            // press goes no further.
            if( !_cursor.onButtonEvent( btn ) )
            {
                Globals.Sound.PlaySound( "hover" );
                return;
            }

            if( btn == ButtonEventID.btn_A )
            {
                Globals.Sound.PlaySound( "click", 0.5f, 0 );
                // Cases match the Selection names given in the constructor; play again switches
                // the app context to the game instead of changing screens.
                switch( _cursor.CurrentSelection.Name )
                {
                    case "play again":
                        Globals.App.SetContext( "game" );
                        break;
                    case "main menu":
                        Globals.ScreenManager.SetScreen( "title" );
                        break;
                    case "character select":
                        Globals.ScreenManager.SetScreen( "characterselect" );
                        break;
                    case "level select":
                        Globals.ScreenManager.SetScreen( "levelselect" );
                        break;
                }
            }
        }
        public override void onReleased( int idx, ButtonEventID btn ) { }
    }
}
