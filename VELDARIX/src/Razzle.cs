/*
 * Player variant that loads its five animation slots, then creates a looping sprite on the idle
 * animation and sizes the entity from that frame. It runs after the Player constructor, which has
 * already built physics, input and the timers whose callbacks read Animations and Sprite.
 */
using Microsoft.Xna.Framework;
using Engine;
using SpriteSheetRuntime;

//blue gorilla
namespace VELDARIX
{
    class Razzle : VELDARIX.Player
    {
        public Razzle(int idx, Vector2 startingPos, Level level) : base(idx, startingPos, level)
        {
            // Add Sprite
            var spritesheet = Globals.Content.Load<SpriteSheet>("Animations\\razzle_idle\\razzle_idle");
            Animations.Add(PlayerAnimation.pa_Idle, new SpriteTexture(spritesheet, "razzle_idle"));
            spritesheet = Globals.Content.Load<SpriteSheet>("Animations\\razzle_run\\razzle_run");
            Animations.Add(PlayerAnimation.pa_Run, new SpriteTexture(spritesheet, "razzle_run"));
            // The jump slot is filled from the idle sheet, so this character shows its idle
            // animation while airborne.
            spritesheet = Globals.Content.Load<SpriteSheet>("Animations\\razzle_idle\\razzle_idle");
            Animations.Add(PlayerAnimation.pa_Jump, new SpriteTexture(spritesheet, "razzle_idle"));
            spritesheet = Globals.Content.Load<SpriteSheet>("Animations\\razzle_stun\\razzle_stun");
            Animations.Add(PlayerAnimation.pa_Stun, new SpriteTexture(spritesheet, "razzle_stun"));
            spritesheet = Globals.Content.Load<SpriteSheet>("Animations\\razzle_die\\razzle_die");
            Animations.Add(PlayerAnimation.pa_Death, new SpriteTexture(spritesheet, "razzle_die"));

            Sprite = new Sprite(Animations[PlayerAnimation.pa_Idle]);
            Sprite.Entity = this;
            Sprite.Looping = true;

            // Taken from the starting texture only; later texture swaps do not change Dimensions
            // here.
            Dimensions = Sprite.Texture.GetSourceRect();
        }
    }
}
