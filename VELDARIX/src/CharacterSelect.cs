using System;
using System.Collections.Generic;
using System.Linq;
using Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VELDARIX
{
    /// <summary>
    /// GUI Screen to wrap the UI for the selection of the characters
    /// </summary>
    class CharacterSelect : GuiScreen
    {
        /// <summary>
        /// Selecting until every pointer is selected or disabled, then Ready, where only player 0
        /// can confirm or go back.
        /// </summary>
        private enum State { Selecting, Ready };

        /// <summary>
        /// Column index comes from the X offset from _origin in steps of 250 px, and that column is
        /// the PlayerTypes value. Row comes from the player index in steps of 70 px.
        /// </summary>
        class Pointer
        {
            private static Vector2 _origin = new Vector2(245, 300);
            private static Vector2 _horizDelta = new Vector2(250, 0);
            private static Vector2 _vertDelta = new Vector2(0, 70);

            private static Dictionary<Common.PlayerTypes, ScreenTexture> tex_mapping = new Dictionary<Common.PlayerTypes, ScreenTexture>();

            public ScreenTexture tex;
            public int player;

            private bool _enabled;

            private CharacterSelect parent;

            public bool Enabled
            {
                get
                {
                    return this._enabled;
                }
                set
                {
                    // The texture's visibility always follows Enabled, so a disabled pointer is
                    // hidden. Init relies on this.
                    this.tex.IsVisible = value;
                    this._enabled = value;
                }
            }

            public Pointer(String tex_ref, int player_idx, CharacterSelect screen)
            {
                tex = new ScreenTexture(tex_ref, Vector2.Zero);
                screen._sprites.Add(tex);
                this.parent = screen;

                this.player = player_idx;
                this.Init();
            }

            public void Init()
            {
                this.tex.Position = _origin + (this.player*_vertDelta);
                this.tex.IsVisible = false;
                this.IsSelected = false;

                this.Enabled = false;
            }

            public bool ToTheRight()
            {
                if (!this.Enabled) { return false; }
                // Teddy is treated as the rightmost column. Moving right stops there.
                if (this.HighlightedCharacter != Common.PlayerTypes.Teddy)
                {
                    this.tex.Position += _horizDelta;
                    return true;
                }
                return false;
            }

            public bool ToTheLeft()
            {
                if (!this.Enabled) { return false; }
                if ((int)this.HighlightedCharacter != 0)
                {
                    this.tex.Position -= _horizDelta;
                    return true;
                }
                return false;
            }

            public Common.PlayerTypes HighlightedCharacter
            {
                // Depends on the enum order matching the columns left to right, with value 0 at
                // _origin. X = 745 gives (745-245)/250 = 2.
                get { return (Common.PlayerTypes)((int)(this.tex.Position.X - _origin.X) / _horizDelta.X); }
            }

            public Common.PlayerTypes GetSelected()
            {
                if (this.IsSelected)
                {
                    return this.HighlightedCharacter;
                }
                // Count acts as the "nothing selected" sentinel.
                return Common.PlayerTypes.Count;
            }

            public bool IsSelected {get; set; }
        }

        private ScreenTexture _background;

        private State _curState;
        private List<Pointer> _pointers;
        private Dictionary<Common.PlayerTypes, bool> _slotFilled;
        private Dictionary<Common.PlayerTypes, ScreenTexture> _portrait_texs;
        private Dictionary<Common.PlayerTypes, ScreenTexture> _gray_texs;
        /// <summary>
        /// Strip slots are keyed by player index, not character, so a portrait shows under the
        /// player who picked it.
        /// </summary>
        private Dictionary<int, Vector2> _portraitPos = new Dictionary<int, Vector2>()
            {
                {0,new Vector2(222,123)},
                {1,new Vector2(429,123)},
                {2,new Vector2(846,123)},
                {3,new Vector2(1056,123)},
            };
        private ScreenTexture _readyTex;

        public CharacterSelect()
        {
            this._pointers = new List<Pointer>();
            this._slotFilled = new Dictionary<Common.PlayerTypes, bool>();
            this._portrait_texs = new Dictionary<Common.PlayerTypes, ScreenTexture>();
            this._gray_texs = new Dictionary<Common.PlayerTypes, ScreenTexture>();

            this._readyTex = new ScreenTexture("Textures\\ready",
                new Vector2(301, 309));

            this._background = new ScreenTexture("Textures\\select-size",
                Vector2.Zero);
            this._background.Position = new Vector2(0, 0);
            this._sprites.Add(this._background);

            // make a correlation list of who is filled and who is not
            this._slotFilled.Add(Common.PlayerTypes.Razzle, false);
            this._slotFilled.Add(Common.PlayerTypes.Puddles, false);
            this._slotFilled.Add(Common.PlayerTypes.Lucky, false);
            this._slotFilled.Add(Common.PlayerTypes.Teddy, false);

            this._portrait_texs[Common.PlayerTypes.Lucky] = new ScreenTexture("Textures\\icon_lucky", new Vector2(222, 123));
            this._portrait_texs[Common.PlayerTypes.Puddles] = new ScreenTexture("Textures\\icon_puddles", new Vector2(429, 123));
            this._portrait_texs[Common.PlayerTypes.Razzle] = new ScreenTexture("Textures\\icon_razzle", new Vector2(846, 123));
            this._portrait_texs[Common.PlayerTypes.Teddy] = new ScreenTexture("Textures\\icon_teddy", new Vector2(1056, 123));

            foreach (ScreenTexture tex in this._portrait_texs.Values)
            {
                tex.SetCentered();
                this._sprites.Add(tex);
            }

            this._gray_texs[Common.PlayerTypes.Lucky] = new ScreenTexture("Textures\\select_lucky_gray", new Vector2(649, 208));
            this._gray_texs[Common.PlayerTypes.Puddles] = new ScreenTexture("Textures\\select_puddles_gray", new Vector2(403, 206));
            this._gray_texs[Common.PlayerTypes.Razzle] = new ScreenTexture("Textures\\select_razzle_gray", new Vector2(155, 207));
            this._gray_texs[Common.PlayerTypes.Teddy] = new ScreenTexture("Textures\\select_teddy_gray", new Vector2(899, 209));

            foreach (ScreenTexture tex in this._gray_texs.Values)
            {
                this._sprites.Add(tex);
            }

            // The player indices 0 to 3 must match _portraitPos keys and the values of
            // _firstOpenPlayer.
            this._pointers.Add(new Pointer("Textures\\pointer-p1", 0, this));
            this._pointers.Add(new Pointer("Textures\\pointer-p2", 1, this));
            this._pointers.Add(new Pointer("Textures\\pointer-p3", 2, this));
            this._pointers.Add(new Pointer("Textures\\pointer-p4", 3, this));
        }

        /// <summary>
        /// initializes the GUI for its initial usage
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();

            // initialize each pointer to default pos.
            foreach (Pointer p in this._pointers)
            {
                p.Init();
            }

            // set all character slots to unfilled.
            foreach (Common.PlayerTypes key in new Dictionary<Common.PlayerTypes, bool>(this._slotFilled).Keys)
            {
                this._slotFilled[key] = false;
            }

            // the first pointer is instantly active since the first player hasn't connected yet.
            Pointer pointer = this._pointers.Find(x => x.player == 0);
            pointer.Enabled = true;

            // make sure all the grey icons are invisible
            foreach (ScreenTexture tex in this._gray_texs.Values)
            {
                tex.IsVisible = false;
            }

            // make sure we are in the initial state selecting
            int phys_idx1 = -1;
            // Keeps only the physical controller of player 0, so that controller stays player 1
            // when re-entering. If none is found, the key -1 is stored.
            foreach (KeyValuePair<int, int> kvp in Common.PhysToPlayer)
            {
                if (kvp.Value == 0)
                {
                    phys_idx1 = kvp.Key;
                }
            }
            Common.PlayerToCharacter.Clear();
            Common.PhysToPlayer.Clear();
            Common.PhysToPlayer[phys_idx1] = 0;
            this._curState = State.Selecting;
        }

        /// <summary>
        /// sets the correct positions for the grayed out icons
        /// </summary>
        public override void Update(GameTime time)
        {
            // Portraits are rebuilt from _slotFilled every frame, so hiding everything first
            // clears unselected characters.
            foreach (ScreenTexture tex in this._portrait_texs.Values)
            {
                tex.IsVisible = false;
            }

            // make the grayscaled icons invisible so they can be turned back on
            //  if the corresponding character's icon is grayscaled
            foreach (ScreenTexture tex in this._gray_texs.Values)
            {
                tex.IsVisible = false;
            }

            // go through each filled slot, and map the pos of the
            //  character icon to the proper pos in the placement strip
            //  as well as move the gray icon into place
            foreach (KeyValuePair<Common.PlayerTypes, bool> kvp in this._slotFilled)
            {
                if (kvp.Value)
                {
                    Common.PlayerTypes type = kvp.Key;
                    // Assumes every filled slot has a selected pointer on it. A null result would
                    // throw on the next line.
                    Pointer pointer = this._pointers.Find(x => x.HighlightedCharacter == type && x.IsSelected);

                    this._portrait_texs[type].Position = this._portraitPos[pointer.player];
                    this._portrait_texs[type].IsVisible = true;
                    this._gray_texs[type].IsVisible = true;
                }
            }

            // make sure all already done pointers are disabled for travel thru selection
            foreach (Pointer p in this._pointers)
            {
                if (p.IsSelected)
                {
                    // Selected pointers are frozen in place, and B while disabled is the
                    // only way to unselect.
                    p.Enabled = false;
                }
            }
        }

        public override void Draw(SpriteBatch batch)
        {
            base.Draw(batch);

            if (this._curState == State.Ready)
            {
                this._readyTex.Draw(batch);
            }
        }

        /// <summary>
        /// routes the press buttons event into different event handlers for each state.
        /// </summary>
        public override void onPressed(int idx, ButtonEventID btn)
        {
            switch (this._curState)
            {
                case State.Ready:
                    this.onPressedReady(idx, btn);
                    break;
                case State.Selecting:
                    this.onPressedSelecting(idx, btn);
                    break;
            }
        }

        /// <summary>
        /// handles button presses during the "ready" state
        /// </summary>
        public void onPressedReady(int idx, ButtonEventID btn) {
            // if this physical idx isn't associated with a player, return.
            if (!(Common.PhysToPlayer.Keys.Contains(idx))) { return; }

            // Only player 0 drives the Ready state. Other controllers are ignored.
            int player = Common.PhysToPlayer[idx];

            // if this player isn't 0, return.
            if (player != 0) { return; }
            if (btn == ButtonEventID.btn_A)
            {
                Globals.ScreenManager.SetScreen("LevelSelect");
            }
            else if (btn == ButtonEventID.btn_B)
            {
                // Iterates over a copy because _slotFilled is modified inside the loop.
                foreach (KeyValuePair<Common.PlayerTypes, bool> kvp in new Dictionary<Common.PlayerTypes, bool>(_slotFilled))
                {
                    if (kvp.Value)
                    {
                        // Only a selected pointer filled the slot; a left pointer may still sit
                        // on the same column.
                        Pointer p = _pointers.Find(x => x.HighlightedCharacter == kvp.Key && x.IsSelected);
                        p.IsSelected = false;
                        p.Enabled = true;

                        _slotFilled[kvp.Key] = false;
                    }
                }
                this._curState = State.Selecting;
            }
        }

        private int _firstOpenPlayer()
        {
            // Lowest player number not yet mapped. Returns -1 when all four are taken.
            for (int i = 0; i < 4; i++)
            {
                if (!Common.PhysToPlayer.Values.Contains(i))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// handles button presses during the "selecting" state
        /// </summary>
        public void onPressedSelecting(int idx, ButtonEventID btn)
        {
            // if this physical idx isn't known, then add it to
            //  the correlation list, and set it as unfilled.
            if (!(Common.PhysToPlayer.Keys.Contains(idx)) ||
                ((Common.PhysToPlayer.Keys.Contains(idx)) && (Common.PhysToPlayer[idx] == -1)))
            {
                // If all four are taken, -1 is stored and no pointer is found, so this controller
                // joins on a later press once a player has left.
                Common.PhysToPlayer[idx] = this._firstOpenPlayer();
                int pos = Common.PhysToPlayer[idx];
                Pointer p = this._pointers.Find(x => x.player == pos);
                if (p != null)
                {
                    p.Enabled = true;
                }
                return;
            }

            // the common case: get the player number
            int player = Common.PhysToPlayer[idx];

            // find the pointer representing that player
            Pointer ptr = this._pointers.Find(x => x.player == player);

            // if it is enabled, we need to process further state
            if (ptr.Enabled)
            {
                // Movement sounds play only when the pointer actually moved, so pressing against
                // an edge stays silent.
                if (btn == ButtonEventID.btn_Right)
                {
                    // resolves haptic feedback problem for failing to move
                    if (ptr.ToTheRight())
                    {
                        Globals.Sound.PlaySound("hover");
                    }
                }
                else if (btn == ButtonEventID.btn_Left)
                {
                    // resolves haptic feedback problem for failing to move
                    if (ptr.ToTheLeft())
                    {
                        Globals.Sound.PlaySound("hover");
                    }
                }
                else if (btn == ButtonEventID.btn_A)
                {
                    // if the highlighted character is unfilled then we can select them with this pointer
                    if (!this._slotFilled[ptr.HighlightedCharacter])
                    {
                        // Filling the slot and marking the pointer together keeps _slotFilled and
                        // IsSelected consistent for Update's lookup.
                        this._slotFilled[ptr.HighlightedCharacter] = true;
                        ptr.IsSelected = true;
                        Globals.Sound.PlaySound("click", 0.5f);
                    }
                    // else the other white arrow already chose that character
                }
                else if (btn == ButtonEventID.btn_B)
                {
                    // "unfill" the selected character if its not filled already (and we are pressing B)
                    // if we are player 1 and we press B, we exit the screen to title (can't unselect other than this)
                    if (!this._slotFilled[ptr.HighlightedCharacter])
                    {
                        if (player == 0)
                        {
                            Globals.ScreenManager.SetScreen("title");
                        }
                        else
                        {
                            ptr.Enabled = false;
                            // Removing the mapping lets the next press from this controller rejoin
                            // through the branch above.
                            Common.PhysToPlayer.Remove(idx);
                        }
                    }
                }
            }
            // if we aren't enabled, and we have hit an already filled slot -> unselect it.
            if (!ptr.Enabled && (ptr.IsSelected) && (btn == ButtonEventID.btn_B))
            {
                ptr.Enabled = true;
                ptr.IsSelected = false;
                this._slotFilled[ptr.HighlightedCharacter] = false;
            }

            // Begin the game if all the pointers are either selected or disabled.
            if (this._pointers.All(x => x.IsSelected || (!x.Enabled)))
            {
                // Picks from an earlier Ready are dropped, so players who left have no entry.
                Common.PlayerToCharacter.Clear();
                foreach (Pointer p in this._pointers)
                {
                    if (p.IsSelected)
                    {
                        // Keyed by player index. Unjoined players get no entry.
                        Common.PlayerToCharacter[p.player] = p.HighlightedCharacter;
                    }
                }

                this._curState = State.Ready;
            }
        }
    }
}
