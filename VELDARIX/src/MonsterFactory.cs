/*
 * Creates monsters for a level from spawn and death textures, speed and power fixed at
 * construction, so every monster a factory makes shares those settings.
 */
using Engine;
using Microsoft.Xna.Framework;

namespace VELDARIX
{
    public class MonsterDef {
        public float speed;
        public int power;
    }

    public interface IEntityFactory<T>
    {
        T Create(Level level);
        Rectangle GetMonsterBounds();
    }

    public class MonsterFactory : EntityFactory<Monster>
    {
        public MonsterFactory(SpriteTexture spawn, SpriteTexture death, float speed, int power)
        {
            _spawnTex = spawn;
            _deathTex = death;

            _speed = speed;
            _power = power;
        }

        /// <summary>
        /// Builds a new Monster on each call; no instance is reused.
        /// </summary>
        public override Monster Create(Level level)
        {
            return new Monster(_spawnTex, _deathTex, _speed, _power, level);
        }
    }
}
