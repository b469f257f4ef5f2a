/*
 * Gives the base cursor the pointer texture and adds no other behaviour.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Engine;

namespace VELDARIX
{
	public class VELDARIXCursor : Cursor
	{
		public VELDARIXCursor() : base(new Engine.ScreenTexture("Textures\\pointer", Vector2.Zero))
		{
		}
	}
}
