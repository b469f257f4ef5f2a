/*
 * A platform body made of evenly spaced pieces that players strike. The collision handler finds
 * the piece nearest the striking player, starts its bump animation, and bounces the monsters and
 * other players standing near that piece. Update must be called each frame to advance the piece
 * animations, and Draw renders one shared sprite at each piece's animated position.
 */
using System;
using System.Collections.Generic;
using Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VELDARIX
{
    public class Platform : Entity
    {
        public Sprite Sprite { get; set; }
        public override Vector2 Position
        {
            get { return _physics.Position; }
            set { _physics.Position = value; }
        }

        public int NumPieces { get; private set; }
        public float PieceWidth { get; private set; }

        public Platform(float x, float y, float width, float height, int num_pieces, float piece_width)
        {
            this.NumPieces = num_pieces;
            this.PieceWidth = piece_width;
            // The body is in the platform group and collides with monsters and players, and the
            // handler runs on each of those collisions.
            _physics = Globals.Physics.createRectangleComponent(width, height, new Vector2(x, y), Constants.GroundFriction);
            _physics.Groups = ColFlags.cf_Platforms;
            _physics.SetCollidesWith(ColFlags.cf_Monsters | ColFlags.cf_Players);
            _physics.AddCollisionHandler(OnEntityCollision);

            for (int i = 0; i < this.NumPieces; ++i)
            {
                // Pieces are centred on the body's X, e.g. 3 pieces of width 1 with X = 5 sit at
                // 4, 5 and 6.
                var piece_x = Position.X + i * PieceWidth - PieceWidth * (this.NumPieces - 1) / 2.0f;
                var piece = new Piece(new Vector2(piece_x, Position.Y));
                _pieces.Add(piece);
            }
        }

        public bool OnEntityCollision(CollisionInfo col_info)
        {
            var collider = Globals.Physics.GetComponent(col_info.Collider.Entity);
            if (collider != null && (collider.Groups & ColFlags.cf_Players) != 0)
            {
                var pos = collider.Position;
                // Collisions whose contact Y is above zero stop here; only the rest can pick a
                // piece.
                if (col_info.Position.Y > 0.0f)
                {
                    return true;
                }

                var active_piece = default(Piece);
                foreach (var piece in _pieces)
                {
                    var diff = Math.Abs(pos.X - piece.Position.X);
                    // The window is PieceWidth / 1.5, wider than half a piece, so neighbouring
                    // windows overlap and the break gives the overlap to the lower-X piece, which
                    // comes earlier in the list.
                    if (diff < (PieceWidth / 1.5f))
                    {
                        active_piece = piece;
                        break;
                    }
                }

                if (active_piece == null)
                {
                    return true;
                }

                active_piece.Animation.Start();

                // Bounce the monsters on top
                foreach (var contact in _physics.ContactList)
                {
                    // Contacts within a full PieceWidth of the struck piece count, a wider reach
                    // than the selection window.
                    if (Math.Abs(contact.Position.X - active_piece.Position.X) < PieceWidth)
                    {
                        // The exact type is compared, so subclasses of Monster are not bounced;
                        // players match only when their direct base type is Player, and the
                        // striking player is skipped.
                        if (contact.Entity.GetType() == typeof(Monster))
                        {
                            ((Monster)contact.Entity).OnBounced();                            
                        }
                        else if (contact.Entity.GetType().BaseType == typeof(Player) && 
                                 contact.Entity != collider.Entity)
                        {
                            // Handle player on player stuff
                            ((Player)contact.Entity).OnBounced();
                        }
                    }
                }
            }

            return true;
        }

        public void Update(GameTime game_time)
        {
            foreach (var piece in _pieces)
            {
                piece.Animation.Update(game_time);
            }
        }

        public void Draw(SpriteBatch batcher)
        {
            if (Sprite != null)
            {
                foreach (var piece in _pieces)
                {
                    Sprite.Draw(batcher, piece.Animation.Position);
                }
            }
        }

        class Piece
        {
            public Vector2 Position { get; set; }
            public IPointAnimation Animation { get; private set; }

            public Piece(Vector2 pos)
            {
                Position = pos;
                var key_frames = new List<PointKey>();
                key_frames.Add(new PointKey(0, 0, 0, 0));
                key_frames.Add(new PointKey(0, 0.15f, 0.05f, 0));
                key_frames.Add(new PointKey(0, 0.15f, 0.02f, 0));
                key_frames.Add(new PointKey(0, 0, 0.05f, 0));

                // The animation offsets from the piece's rest position; Draw uses its animated
                // Position rather than Piece.Position.
                this.Animation = new OffsetLERPAnimation(key_frames, Position);
            }
        }

        private PhysicsComponent _physics;
        private List<Piece> _pieces = new List<Piece>();
    }
}
