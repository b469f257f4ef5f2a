/*
 * Player variant that loads its five animations, then creates a looping sprite on the idle
 * animation and sizes the entity from that frame. It runs after the Player constructor, which has
 * already built physics, input and the timers whose callbacks read Animations and Sprite.
 */
using Microsoft.Xna.Framework;
using Engine;
using SpriteSheetRuntime;

//storm trooper
namespace VELDARIX
{
    class Lucky : VELDARIX.Player
    {
        public Lucky(int idx, Vector2 startingPos, Level level) : base(idx, startingPos, level)
        {
            // Add Sprite
            var spritesheet = Globals.Content.Load<SpriteSheet>("Animations\\lucky_idle\\lucky_idle");
            // Dictionary.Add throws on a duplicate key, so each PlayerAnimation is added exactly
            // once.
            Animations.Add(PlayerAnimation.pa_Idle, new SpriteTexture(spritesheet, "lucky_idle"));
            spritesheet = Globals.Content.Load<SpriteSheet>("Animations\\lucky_run\\lucky_run");
            Animations.Add(PlayerAnimation.pa_Run, new SpriteTexture(spritesheet, "lucky_run"));
            spritesheet = Globals.Content.Load<SpriteSheet>("Animations\\lucky_jump\\lucky_jump");
            Animations.Add(PlayerAnimation.pa_Jump, new SpriteTexture(spritesheet, "lucky_jump"));
            spritesheet = Globals.Content.Load<SpriteSheet>("Animations\\lucky_stun\\lucky_stun");
            Animations.Add(PlayerAnimation.pa_Stun, new SpriteTexture(spritesheet, "lucky_stun"));
            spritesheet = Globals.Content.Load<SpriteSheet>("Animations\\lucky_die\\lucky_die");
            Animations.Add(PlayerAnimation.pa_Death, new SpriteTexture(spritesheet, "lucky_die"));


            Sprite = new Sprite(Animations[PlayerAnimation.pa_Idle]);
            Sprite.Entity = this;
            Sprite.Looping = true;

            // Taken from the starting texture only; later texture swaps do not change Dimensions
            // here.
            Dimensions = Sprite.Texture.GetSourceRect();
        }
    }
}
