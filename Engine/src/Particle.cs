/*
 * Base for a short-lived sprite. Update moves it by velocity times elapsed seconds and ages it,
 * IsDead turns true once age passes _lifespan, and Draw renders the texture around its center,
 * tinted by Color scaled by Alpha.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace Engine {
	public abstract class Particle {
		private Texture2D _texture = null;
		protected Texture2D Texture {
			get { return _texture; }
			// Setting the texture recomputes Center as half its size, so scaling is around the
			// texture's middle.
			set { _texture = value; Center = new Vector2(_texture.Bounds.Width / 2.0f, _texture.Bounds.Height / 2.0f); }
		}
		protected Vector2 Center {   get;   set; }
		protected Color Color { get;   set;   }
		protected float Alpha {	get;	set;	}
		protected float Scale { get;   set;     }
		protected Vector2 Position { get; set; }
		protected Vector2 Velocity { get; set; }
		protected float _lifespan;
		private float _age;

		public bool IsDead { get { return _age > _lifespan; } }
		/// <summary>
		/// Fraction of life used. Example: age 1.5 with lifespan 3 gives 0.5.
		/// </summary>
		public float LifeStage { get { return _age / _lifespan; } }
		
		public Particle() : base() {
			_age = 0;
			Color = Color.White;
			Alpha = 1.0f;
			Scale = 1.0f;
		}

		public virtual void Update(GameTime time) {
			float elapsed = (float)time.ElapsedGameTime.TotalSeconds;
			Position += Velocity * elapsed;
			_age += elapsed;
		}

		public virtual void Draw(SpriteBatch batch) {
			batch.Draw(_texture, Position, null, Color * Alpha, 0, Center, Scale, SpriteEffects.None, 0);
		}
	}
}
