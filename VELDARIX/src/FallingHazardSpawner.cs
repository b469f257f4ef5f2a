/*
 * Drops one hazard per spawn from a random point along the top of the level, aimed at a randomly
 * chosen live player. It then recomputes the spawn interval from the match clock. The base Spawner
 * decides when OnSpawn runs and which factory CurFac returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Engine;
using Microsoft.Xna.Framework.Graphics;

namespace VELDARIX
{
    /// <summary>
    /// Spawner type for FallingHazard.
    /// </summary>
    public class FallingHazardSpawner : Spawner<FallingHazard>
    {
        float _initialSpawnTime;

        public FallingHazardSpawner(Level level, float x, float y, 
            List<IEntityFactory<FallingHazard>> fac_in, float spawn_time)
            : base(level, x, y, fac_in, spawn_time)
        {
            _initialSpawnTime = spawn_time;

        }

        public override void OnSpawn()
        {
            FallingHazard hazard = CurFac.Create(Level);

            Vector4 bounds = Level.Bounds;
            float width = bounds.Z - bounds.X;
            Random rand = new Random();

            // x is uniform across Bounds.X to Bounds.Z (1.31 to 16.96 in Level). The height is the
            // spawner's own Y.
            hazard.Position = new Vector2(bounds.X + ((float)rand.NextDouble() * width), this.Position.Y);

            // aim for a player
            List<Player> players = Level.PlayerList.FindAll(x => !x.Dead);

            if (players.Count == 0)
                return; // nothing to throw at (there are no players...)

            Vector2 target_pos = players[rand.Next(players.Count)].Position;
            Vector2 target_dir = target_pos - hazard.Position;
            target_dir.Normalize();

            const float DROP_WIDTH = 6f;
            // Only the horizontal part is scaled by 6: a direction of (0.6, -0.8) becomes (3.6,
            // -0.8).
            Vector2 vel_dir = new Vector2(DROP_WIDTH * target_dir.X, target_dir.Y);
            hazard.Physics.ApplyLinearVelocity(vel_dir, true);
            Level.SpawnMonster(hazard);

            // The interval is taken from the original spawn time each time, not reduced step by
            // step, so it follows Level.ElapsedTime through GetLightningSpawnIncrease.
            SpawnTime = _initialSpawnTime - Level.GetLightningSpawnIncrease();
        }
    }
}
