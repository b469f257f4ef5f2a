/*
 * Player variant that loads its five animations from the teddy sheets, then creates a looping
 * sprite on the idle animation and sizes the entity from that frame. It runs after the Player
 * constructor, which has already built physics, input and the timers whose callbacks read
 * Animations and Sprite.
 */
using Microsoft.Xna.Framework;
using Engine;
using SpriteSheetRuntime;

//pink/orange bear
namespace VELDARIX
{
    class Teddy : VELDARIX.Player
    {
        public Teddy(int idx, Vector2 startingPos, Level level) : base(idx, startingPos, level)
        {
            // Add Sprite
            var spritesheet = Globals.Content.Load<SpriteSheet>("Animations\\teddy_idle\\teddy_idle");
            // Dictionary.Add throws on a duplicate key, so each PlayerAnimation is added exactly
            // once.
            Animations.Add(PlayerAnimation.pa_Idle, new SpriteTexture(spritesheet, "teddy_idle"));
            spritesheet = Globals.Content.Load<SpriteSheet>("Animations\\teddy_run\\teddy_run");
            Animations.Add(PlayerAnimation.pa_Run, new SpriteTexture(spritesheet, "teddy_run"));
            spritesheet = Globals.Content.Load<SpriteSheet>("Animations\\teddy_jump\\teddy_jump");
            Animations.Add(PlayerAnimation.pa_Jump, new SpriteTexture(spritesheet, "teddy_jump"));
            spritesheet = Globals.Content.Load<SpriteSheet>("Animations\\teddy_stun\\teddy_stun");
            Animations.Add(PlayerAnimation.pa_Stun, new SpriteTexture(spritesheet, "teddy_stun"));
            spritesheet = Globals.Content.Load<SpriteSheet>("Animations\\teddy_die\\teddy_die");
            Animations.Add(PlayerAnimation.pa_Death, new SpriteTexture(spritesheet, "teddy_die"));


            Sprite = new Sprite(Animations[PlayerAnimation.pa_Idle]);
            Sprite.Entity = this;
            Sprite.Looping = true;

            Dimensions = Sprite.Texture.GetSourceRect();
        }
    }
}
