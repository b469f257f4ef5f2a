/*
 * Menu navigation. Selection objects are linked in four directions to form a grid. Cursor holds
 * the current Selection, moves along those links on directional button events, and moves its
 * texture to the selected item's position whenever the selection changes. onButtonEvent returns
 * false for the four directions and true for any other button.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Engine;

namespace VELDARIX
{
    public class Selection
    {
        //Text
        public string Name { get; set; }

        //Cursor position
        public Vector2 Position { get; set; }

        // Directions
        public Selection Up { get; set; }
        /// <summary>
        /// A null direction marks an edge; the matching Move call then does nothing and returns
        /// false.
        /// </summary>
        public Selection Down { get; set; }
        public Selection Left { get; set; }
        public Selection Right { get; set; }

        //Constructs a Selection Object
        public Selection(Vector2 pos_in, string name_in)
        {
            Position = pos_in;
            Name = name_in;

            // Everything is null unless otherwise specified
            Up = null;
            Down = null;
            Left = null;
            Right = null;
        }

        //Links a Selection in specific cardinal directions.
        public void LinkUp(Selection sel){ Up = sel; sel.Down = this; }
        public void LinkDown(Selection sel) { Down = sel; sel.Up = this; }
        public void LinkRight(Selection sel) { Right = sel; sel.Left = this; }
        public void LinkLeft(Selection sel) { Left = sel; sel.Right = this; }        
    }

    /// <summary>
    /// Cursor for a selectable and visual selection.
    /// </summary>
    public class Cursor
    {
        ScreenTexture _texture;
        public ScreenTexture Texture { get { return _texture; } }

        Selection _selection;

        //default Button events
        public bool onButtonEvent(ButtonEventID btn)
        {
            // The four directions return false whether or not the cursor actually moved.
            switch (btn)
            {
                case ButtonEventID.btn_Down:
                    MoveDown();
                    return false;

                case ButtonEventID.btn_Left:
                    MoveLeft();
                    return false;

                case ButtonEventID.btn_Right:
                    MoveRight();
                    return false;

                case ButtonEventID.btn_Up:
                    MoveUp();
                    return false;
            }
            return true;
        }
        

        public bool MoveUp()
        {
            
            // _selection is read without a null check, so a selection must be assigned before any
            // move. The constructor leaves it null.
            if (_selection.Up != null)
            {
                // The setter already moves the texture, so the position is applied again by the
                // next call.
                CurrentSelection = CurrentSelection.Up;
                _onNewSelection();
                return true;
            }
            return false;
        }

        public bool MoveDown()
        {
            
            if (_selection.Down != null)
            {
                CurrentSelection = CurrentSelection.Down;
                _onNewSelection();
                return true;
            }
            return false;
        }

        public bool MoveLeft()
        {
            
            if (_selection.Left != null)
            {
                CurrentSelection = CurrentSelection.Left;
                _onNewSelection();
                return true;
            }
            return false;
        }

        public bool MoveRight()
        {            
            if (_selection.Right != null)
            {
                CurrentSelection = CurrentSelection.Right;
                _onNewSelection();
                return true;
            }
            return false;
        }
        
        public Selection CurrentSelection
        {
            get { return _selection; }
            // Every assignment, including from the Move methods, moves the cursor texture at once.
            set { _selection = value; _onNewSelection(); }
        }

        /// <param name="tex_in">ScreenTexture to render for the cursor.</param>
        /// <returns>Constructs a Cursor object.</returns>
        public Cursor(ScreenTexture tex_in)
        {
            _texture = tex_in;
            // Starts with no selection. _onNewSelection skips null, so the texture keeps its
            // position until a selection is assigned.
            CurrentSelection = null;
        }

        void _onNewSelection()
        {
            if(CurrentSelection != null) // if its not null (and it shouldnt be)
                _texture.Position = CurrentSelection.Position;
        }
    }
}
