/*
 * Player variant that loads five animations from the puddle sheets, starts its looping sprite on
 * the run animation and sizes the entity from that frame. It runs after the Player constructor,
 * whose stun and recovery callbacks read Animations and Sprite, so both must be ready before any
 * hit lands.
 */
using Microsoft.Xna.Framework;
using Engine;
using SpriteSheetRuntime;

//green color people
namespace VELDARIX
{
    class Puddles : VELDARIX.Player
    {
        public Puddles(int idx, Vector2 startingPos, Level level) : base(idx, startingPos, level)
        {
            // Add Sprite
            var spritesheet = Globals.Content.Load<SpriteSheet>("Animations\\puddle_idle\\puddle_idle");
            Animations.Add(PlayerAnimation.pa_Idle, new SpriteTexture(spritesheet, "puddle_idle"));
            spritesheet = Globals.Content.Load<SpriteSheet>("Animations\\puddle_run\\puddle_run");
            Animations.Add(PlayerAnimation.pa_Run, new SpriteTexture(spritesheet, "puddle_run"));
            spritesheet = Globals.Content.Load<SpriteSheet>("Animations\\puddle_jump\\puddle_jump");
            Animations.Add(PlayerAnimation.pa_Jump, new SpriteTexture(spritesheet, "puddle_jump"));
            spritesheet = Globals.Content.Load<SpriteSheet>("Animations\\puddle_stun\\puddle_stun");
            Animations.Add(PlayerAnimation.pa_Stun, new SpriteTexture(spritesheet, "puddle_stun"));
            spritesheet = Globals.Content.Load<SpriteSheet>("Animations\\puddle_die\\puddle_die");
            Animations.Add(PlayerAnimation.pa_Death, new SpriteTexture(spritesheet, "puddle_die"));

            // Starts on the run animation; UpdateSprite switches to idle on the first frame the
            // player has control and no horizontal speed.
            Sprite = new Sprite(Animations[PlayerAnimation.pa_Run]);
            Sprite.Entity = this;
            Sprite.Looping = true;

            Dimensions = Sprite.Texture.GetSourceRect();
        }
    }
}
