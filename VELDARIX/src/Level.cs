/*
 * Holds one match: the level geometry and backdrop copied from a LevelReader, the players,
 * spawners, spawned monsters and hazards, the particle emitters and the HUD. The constructor
 * builds walls, portals and players and starts in GameStarting. Update dispatches on the state.
 * GameStarting shows "READY?" and "GO!" before handing control to the players. Playing advances
 * the match clock that drives rank, drain damage and spawn rates, and updates every object.
 * GameEnding only ticks the end timer. Spawned entities come and go through SpawnMonster and
 * RemoveMonster, and OnPlayerDeath records the result once every player is dead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Engine;

namespace VELDARIX
{
    public class Level
    {
        #region Private Fields

        protected GameContext _parentContext;
        protected Sprite _backgroundSprite;
        private List<Platform> _platforms = new List<Platform>();
        private List<ISpawner> _spawners = new List<ISpawner>();
        /// <summary>
        /// Monsters and falling hazards spawned during play. A FallingHazard removes itself through
        /// RemoveMonster from inside its own Update.
        /// </summary>
        private List<VELDARIXEntity> _entities = new List<VELDARIXEntity>();
        private List<ParticleEmitter> _emitters= new List<ParticleEmitter>();
        private List<Player> _players = new List<Player>();
        protected Hud _hud;

        private PhysicsComponent _leftWall;
        private PhysicsComponent _rightWall;
        private PhysicsComponent _ground;
        private PhysicsComponent _ceiling;

        private ExitPortal _leftExit;
        private ExitPortal _rightExit;

        private bool _allowPlayerControl;

        /// <summary>
        /// Seconds spent in GameStarting; crossing 0.5, 1.5 and 1.8 triggers the intro steps.
        /// </summary>
        private float _startingTimer; // helps with the initial animation

        /// <summary>
        /// Seconds since the last drain tick, set back to 0 after each tick.
        /// </summary>
        private float _drainTimer; // helps with the health drain

        private LevelState _curState;
        /// <summary>
        /// OnPlayerDeath starts this timer when the last player dies. While it is active,
        /// UpdatePlaying stops updating the match.
        /// </summary>
        private ActionTimer _gameEndTimer;
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the name of the level.
        /// </summary>
        /// <value></value>
        public string LevelName
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds (left x, top y, right x, ground y) in physics units. The constructor sets it from
        /// the wall positions: X 1.31, Y 8.03, Z 16.96, W 0.5.
        /// </summary>
        public Vector4 Bounds
        {
            get;
            private set;
        }

        public GameContext Context
        {
            get
            {
                return _parentContext;
            }
        }

        /// <summary>
        /// Gets the list of in-game players.
        /// </summary>
        /// <value></value>
        public List<Player> PlayerList
        {
            get
            {
                // Returns a copy, so callers such as FallingHazardSpawner can filter it without
                // touching the level's own list.
                return new List<Player>(_players);
            }
        }

        // don't let the player move if the ready/set/go animation
        // hasn't finished or if we're paused
        public bool AllowPlayerControl
        {
            get 
            {
                // Pausing the context blocks player control even in Playing, without changing the
                // stored flag.
                return !Context.Paused && _allowPlayerControl; 
            }

            private set
            {
                _allowPlayerControl = value;
            }
        }

        /// <summary>
        /// Match clock in seconds, counted only in UpdatePlaying. Rank, drain damage and spawn
        /// rates are all read from it.
        /// </summary>
        public float ElapsedTime
        {
            get;
            private set;
        }

        private Rank CurrentRank
        {
            get;
            set;
        }

        public string Music
        {
            get;
            set;
        }

        public enum LevelState
        {
            GameStarting,
            Playing,
            GameEnding,
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="tile_map"></param>
        /// <param name="parent"></param>
        public Level(LevelReader tile_map, GameContext parent)
        {
            // Bounds is only set further down, after _fillLevelData has created the
            // FallingHazardSpawner. This works because that spawner reads Bounds only inside
            // OnSpawn.
            _parentContext = parent;
            _fillLevelData(tile_map);
            _hud = new Hud(this);
            // The match starts at the first rank, and UpdatePlaying moves it forward as
            // ElapsedTime grows.
            CurrentRank = Common.Ranks.First();

            float leftWallXPos = 1.31f; // In meteres I believe here for the physcis engine
            float rightWallXPos = 16.96f;
            float topWallYPos = 8.03f;

            // Side walls are 1 by 20 and the ground and ceiling are 20 by 1, in physics units.
            // Only the ground and the side walls are given the cf_Wall group.
            _rightWall = Globals.Physics.createRectangleComponent(1, 20, new Vector2(rightWallXPos, 5.1f), Constants.GroundFriction, false);
            _leftWall = Globals.Physics.createRectangleComponent(1, 20, new Vector2(leftWallXPos, 1.1f), Constants.GroundFriction, false);
            _ground = Globals.Physics.createRectangleComponent(20, 1, new Vector2(10, 0.5f), Constants.GroundFriction, false);
            _ceiling = Globals.Physics.createRectangleComponent(20, 1, new Vector2(10, topWallYPos), Constants.GroundFriction, false);

            Bounds = new Vector4(leftWallXPos, topWallYPos, rightWallXPos, 0.5f);

            _ground.Groups = ColFlags.cf_Wall;
            _leftWall.Groups = ColFlags.cf_Wall;
            _rightWall.Groups = ColFlags.cf_Wall;
            #region ExitPortal loading.
            // Portal animations come from a folder and sheet both named after SpawnerAnim: a
            // SpawnerAnim of "door" loads Animations\door\door and
            // Animations\door_right\door_right. ExitPortalPos[0] places the left portal and [1]
            // the right one.
            string entryAnimPath = string.Format(@"Animations\{0}\{0}", tile_map.SpawnerAnim);
            Sprite entryPortal1 = new Sprite(new SpriteTexture(Globals.Content.Load
                <SpriteSheetRuntime.SpriteSheet>(entryAnimPath), tile_map.SpawnerAnim));
            entryAnimPath = string.Format(@"Animations\{0}_right\{0}_right", tile_map.SpawnerAnim);
            Sprite entryPortal2 = new Sprite(new SpriteTexture(Globals.Content.Load
                <SpriteSheetRuntime.SpriteSheet>(entryAnimPath), tile_map.SpawnerAnim + "_right"));

            _rightExit = new ExitPortal(this, entryPortal2, tile_map.ExitPortalPos[1], tile_map.ExitPortalAnimated);
            _leftExit = new ExitPortal(this, entryPortal1, tile_map.ExitPortalPos[0], tile_map.ExitPortalAnimated);
            #endregion

            // create players

            int i = 0;
            // Start positions are handed out in dictionary order, and only to recognised character
            // types. An unrecognised entry adds no player and uses no position, so the next player
            // takes that position instead.
            foreach (KeyValuePair<int, Common.PlayerTypes> kvp in Common.PlayerToCharacter)
            {
                if (kvp.Value == Common.PlayerTypes.Puddles)
                    _players.Add(new Puddles(kvp.Key, tile_map.PlayerStartPos[i++], this));
                else if (kvp.Value == Common.PlayerTypes.Lucky)
                    _players.Add(new Lucky(kvp.Key, tile_map.PlayerStartPos[i++], this));
                else if (kvp.Value == Common.PlayerTypes.Razzle)
                    _players.Add(new Razzle(kvp.Key, tile_map.PlayerStartPos[i++], this));
                else if (kvp.Value == Common.PlayerTypes.Teddy)
                    _players.Add(new Teddy(kvp.Key, tile_map.PlayerStartPos[i++], this));
            }

            // create HPBars
            Texture2D hp_tex = Globals.Content.Load<Texture2D>(@"Textures\hp-bar");

            Vector2[] hp_pos = {
                new Vector2(131, 154),
                new Vector2(338, 154),
                new Vector2(756, 154),
                new Vector2(964, 154),
            };

            // Zip stops at the shorter sequence, so at most four players get Dead cleared, input
            // and physics registration and an HP bar. Player n's bar sits at hp_pos[n].
            foreach (var tup in Enumerable.Zip(_players, Enumerable.Range(0, 4),
                                            (p, index) => new { p, index }))
            {
                tup.p.Dead = false;
                Globals.Input.registerComponent(tup.p.Input);
                Globals.Physics.registerComponent(tup.p, tup.p.Physics);
                _hud.AddHPBar(new HPBar(hp_tex, hp_pos[tup.index]), tup.p);
            }

            Music = tile_map.Music;
            // When the level names no music, no PlayMusic call is made.
            if (Music != null)
            {
                Globals.Sound.PlayMusic(Music);
            }

            // The timer gets the _startEndGame and _endGame callbacks, and OnPlayerDeath starts
            // it. _endGame hands over to the shell's BattleReport screen.
            _gameEndTimer = new ActionTimer(2.0f, _startEndGame, _endGame);

            _curState = LevelState.GameStarting;
            // Players stay frozen until UpdateGameStarting reaches 1.8 seconds.
            AllowPlayerControl = false;
        }

        private void _addFactory(List<IEntityFactory<Monster>> monster_facs, MonsterDef def, string movement_anim, string death_anim)
        {
            // The movement animation is a sprite sheet at Animations\name\name. The death image is
            // a single texture under Textures.
            SpriteTexture movement_tex = new SpriteTexture(
                Globals.Content.Load<SpriteSheetRuntime.SpriteSheet>(string.Format(@"Animations\{0}\{0}",
                    movement_anim, movement_anim)), movement_anim);
            
            SpriteTexture death_tex = new SpriteTexture(
                Globals.Content.Load<Texture2D>(string.Format(@"Textures\{0}",
                    death_anim)));

            monster_facs.Add(new MonsterFactory(movement_tex, death_tex, def.speed,
                def.power));

        }

        /// <summary>
        /// Fill all the level data from LevelReader
        /// into level (so we can free the level reader)
        /// </summary>
        /// <param name="tile_map">level reader we pull data from</param>
        private void _fillLevelData(LevelReader tile_map)
        {
            Sprite plat_sprite = new Sprite(tile_map.TileTex);
            _backgroundSprite = new Sprite(tile_map.LevelBackgroundTex);

            LevelName = tile_map.LevelName;

            // monster factories
            List<IEntityFactory<Monster>> monster_facs = new List<IEntityFactory<Monster>>();

            // Each known monster key maps to its walk or fly sheet and its death texture; a key
            // not listed adds no factory. Factory order follows the dictionary, and that order is
            // the order in which the monster spawners cycle.
            foreach (KeyValuePair<string, MonsterDef> kvp in Common.MonsterDefs)
            {
                if (kvp.Key == "bat")
                    _addFactory(monster_facs, kvp.Value, "bat_fly", "bat_die");
                else if (kvp.Key == "bee")
                    _addFactory(monster_facs, kvp.Value, "bee_fly", "bee_die");
                else if (kvp.Key == "mouse")
                    _addFactory(monster_facs, kvp.Value, "mouse_walk", "mouse_die");
                else if (kvp.Key == "bird")
                    _addFactory(monster_facs, kvp.Value, "bird_walk", "bird_die");
                else if (kvp.Key == "butterfly")
                    _addFactory(monster_facs, kvp.Value, "butterfly_fly", "butterfly_die");
                else if (kvp.Key == "crab")
                    _addFactory(monster_facs, kvp.Value, "crab_walk", "crab_die");
                else if (kvp.Key == "dino")
                    _addFactory(monster_facs, kvp.Value, "dino_walk", "dino_die");
                else if (kvp.Key == "hedgehog")
                    _addFactory(monster_facs, kvp.Value, "hedgehog_walk", "porcupine_die");
                else if (kvp.Key == "helicopter")
                    _addFactory(monster_facs, kvp.Value, "helicopter_fly", "helicopter_die");
                else if (kvp.Key == "cat")
                    _addFactory(monster_facs, kvp.Value, "cat_walk", "cat_die");
                else if (kvp.Key == "snake")
                    _addFactory(monster_facs, kvp.Value, "snake_walk", "snake_die");
                else if (kvp.Key == "soldier")
                    _addFactory(monster_facs, kvp.Value, "soldier_walk", "soldier_die");
            }

            // hazard factories
            List<IEntityFactory<FallingHazard>> hazard_facs = new List<IEntityFactory<FallingHazard>>();

            SpriteTexture hazard_spawn_tex;
            SpriteTexture hazard_death_tex;

            foreach (KeyValuePair<string, MonsterDef> kvp in Common.FallingHazardDefs)
            {
                // Only the "lightning" entry yields a factory, using the same texture alive and
                // dead. Other FallingHazardDefs entries are ignored.
                if (kvp.Key == "lightning")
                {
                    hazard_spawn_tex = new SpriteTexture(
                        Globals.Content.Load<Texture2D>(@"Textures\lightning"));

                    hazard_death_tex = new SpriteTexture(
                        Globals.Content.Load<Texture2D>(@"Textures\lightning"));

                    hazard_facs.Add(new FallingHazardFactory(hazard_spawn_tex, 
                        hazard_death_tex, kvp.Value.speed, kvp.Value.power));
                }
            }


            // spawners
            _spawners.Clear(); // one spawner per gameplay

            // The left and right spawners share one factory list. Either is left out when
            // _loadSpawner returns null.
            ISpawner spawner = _loadSpawner(tile_map, monster_facs, Direction.Left);
            if (spawner != null)
                _spawners.Add(spawner);

            spawner = _loadSpawner(tile_map, monster_facs, Direction.Right);
            if (spawner != null)
                _spawners.Add(spawner);

            ISpawner lightning_spawner;
            // A FallingHazardSpawnTime of zero or less disables lightning. Otherwise the spawner
            // sits at y 8, just under the ceiling at 8.03, and picks its own x on each spawn.
            if (Common.FallingHazardSpawnTime > 0)
            {
                lightning_spawner = new FallingHazardSpawner(this, 0, 8, hazard_facs, Common.FallingHazardSpawnTime);
                _spawners.Add(lightning_spawner);
            }


            int j, k, curWidth;
            Tile tile, prevTile;
            int startPlat;
            float startX;
            float width;
            Platform platform;
            float platx_offset = 1.8428571f;
            float platy_offset = 1.0285715f;

            // platforms
            for (j = 0; j < tile_map.Height; j++)
            {
                /*
                 * We want to "join" neighbouring platform tiles in a single row,
                 * hence the weird loops. Shingling?
                 */
                prevTile = new Tile();
                // Runs of adjacent platform tiles in a row merge into one Platform. For the row
                // [empty, P, P, P, empty], a run starts at k=1 with width 1 and grows to 3 by k=3.
                // At k=4 it closes with width 3*TileWidth and centre x = 1*TileWidth +
                // 1.5*TileWidth + platx_offset.
                curWidth = 0;
                startPlat = 0;
                for (k = 0; k < tile_map.Width; k++)
                {
                    tile = tile_map.Tile(k, j);

                    if (tile.bPlatform)
                    {
                        if (prevTile.bPlatform)
                        {
                            curWidth++;
                        }
                        else
                        {
                            curWidth = 1;
                            startPlat = k;
                        }

                    }

                    // A run closes on the first non-platform tile after it, or at the last column.
                    // In the last-column case the current tile has already been counted, so a row
                    // ending in P P emits width 2.
                    if ((!tile.bPlatform && prevTile.bPlatform)
                        || (tile.bPlatform && k == tile_map.Width - 1))
                    {

                        width = curWidth * tile_map.TileWidth;
                        startX = startPlat * tile_map.TileWidth + width / 2 + platx_offset;

                        // Row j is placed at j*VerticalSpacing + platy_offset, and every platform
                        // shares the single plat_sprite instance.
                        platform = new Platform(startX, (j * tile_map.VerticalSpacing + platy_offset),
                            width, tile_map.TileHeight, curWidth, tile_map.TileWidth
                        );
                        platform.Sprite = plat_sprite;
                        _platforms.Add(platform);
                    }

                    prevTile = tile;
                }
            }
        }

        private ISpawner _loadSpawner(LevelReader tile_map, List<IEntityFactory<Monster>> monster_facs, Direction dir)
        {
            // No spawner is made without a spawner animation or without at least one monster
            // factory.
            if (tile_map.SpawnerAnim == null || !monster_facs.Any())
                return null;

            string animName = "";

            // Only the right spawner uses the "_right" sheet and animation name. SpawnerPos is
            // indexed by the Direction value.
            if (dir == Direction.Right)
                animName = "_right";

            string entryAnimPath = string.Format(@"Animations\{0}{1}\{0}{1}", 
                tile_map.SpawnerAnim, animName);
            SpriteSheetRuntime.SpriteSheet spawn_sheet = Globals.Content.Load
                <SpriteSheetRuntime.SpriteSheet>(entryAnimPath);
            Sprite spawnSprite = new Sprite(
                new SpriteTexture(spawn_sheet, tile_map.SpawnerAnim));

            spawnSprite = new Sprite(
                new SpriteTexture(spawn_sheet, tile_map.SpawnerAnim + animName));
            spawnSprite.Looping = true;

            // initial spawn time is stored in Common
            return new MonsterSpawner(this, tile_map.SpawnerPos[(int)dir].X, tile_map.SpawnerPos[(int)dir].Y,
                spawnSprite, monster_facs, Common.MonsterSpawnTime);
        }
        #endregion

        #region Update Methods

        /// <summary>
        /// Update and check for collisions in level.Players first,
        /// Then collisions between Players and Monsters.
        /// Then update Monsters.
        /// </summary>
        /// <param name="game_time">current game time</param>
        public void Update(GameTime game_time)
        {
            // The HUD updates after the switch in every state, so its text and flashes keep
            // running during the intro and the ending.
            switch (_curState)
            {
                case LevelState.GameStarting:
                    UpdateGameStarting(game_time);
                    break;
                case LevelState.Playing:
                    UpdatePlaying(game_time);
                    break;
                case LevelState.GameEnding:
                    UpdateGameEnding(game_time);
                    break;
            }

            _hud.Update(game_time);
        }

        private void UpdatePlaying(GameTime game_time)
        {
            float elapsed_secs = (float)game_time.ElapsedGameTime.TotalSeconds;
            // Both clocks advance before the end-timer check, so ElapsedTime keeps counting on any
            // Playing frame after the end timer has started.
            ElapsedTime += elapsed_secs;
            _drainTimer += elapsed_secs;

            if (_gameEndTimer.IsActive)
                return;

            // Each time the timer passes one second, every player in _players takes GetDrainDamage
            // at the current ElapsedTime. At 60 frames a second this happens on about every 61st
            // frame.
            if (_drainTimer > 1.0f) // drain time is one second...
            {
                foreach (Player player in _players)
                    player.TakeDamage(GetDrainDamage());
                _drainTimer = 0;
            }


            // Rank checks stop once the last rank is reached. Each rank change flashes the screen
            // and shows the rank name followed by "!". The change to the rank whose threshold is
            // 360 also switches the music to sudden_death.
            if (CurrentRank != Common.Ranks.Last())
            {
                Rank r = Common.GetRank(ElapsedTime);
                if (CurrentRank != r)
                {
                    CurrentRank = r;
                    _hud.FlashScreen();
                    _hud.ShowText(CurrentRank.rank + "!");

                    // Insert New Music Here.
                    if (CurrentRank.threshold == 360.0f)
                    {
                        Music = "sudden_death";
                        Globals.Sound.PlayMusic(Music);
                    }
                }
            }

            foreach (ISpawner spawner in _spawners)
            {
                spawner.Update(game_time);
            }

            _leftExit.Update(game_time);
            _rightExit.Update(game_time);
            // The loop runs over a copy because a FallingHazard's Update calls RemoveMonster,
            // which would otherwise change _entities during enumeration and throw.
            List<VELDARIXEntity> temp_entities = new List<VELDARIXEntity>(_entities);

            foreach (VELDARIXEntity mon in temp_entities)
            {
                mon.Update(game_time);
            }

            foreach (Player player in _players)
            {
                player.Update(game_time);
            }

            foreach (Platform platform in _platforms)
            {
                platform.Update(game_time);
            }

            foreach (ParticleEmitter emitter in _emitters)
            {
                emitter.Update(game_time);
            }

            // Here the all-dead check calls GameContext.OnLevelFinished, which reloads the level
            // only in SkipShell mode.
            if (_players.Count(player => !player.Dead) <= 0)
            {
                _parentContext.OnLevelFinished();
            }
        }

        private void UpdateGameStarting(GameTime game_time)
        {
            float elapsed_secs = (float)game_time.ElapsedGameTime.TotalSeconds;

            // Each step fires on the frame the timer crosses its mark: "READY?" at 0.5 s, "GO!" at
            // 1.5 s, and at 1.8 s control is enabled and the state moves to Playing.
            if (_startingTimer < 0.5f && _startingTimer + elapsed_secs >= 0.5f)
                _hud.ShowText("READY?");
            else if (_startingTimer < 1.5f && _startingTimer + elapsed_secs >= 1.5f)
            {
                _hud.ShowText("GO!");
            }
            else if (_startingTimer < 1.8f && _startingTimer + elapsed_secs >= 1.8f)
            {
                AllowPlayerControl = true;
                _curState = LevelState.Playing;
            }

            _startingTimer += elapsed_secs;
        }

        private void UpdateGameEnding(GameTime game_time)
        {
            _gameEndTimer.Update(game_time);
        }
        #endregion

        #region Draw Method

        /// <summary>
        /// Draw background and then all Players and finally all Monsters in current level
        /// </summary>
        /// <param name="batcher"></param>
        public void Draw(SpriteBatch batcher)
        {
            // The background is centred at pixel point (640, 360), converted to physics units.
            _backgroundSprite.Draw(batcher, 
                new Vector2(640, 360) / Engine.Constants.PixelsPerMeter);

            // Draw order sets the layering: background, platforms, players, monsters, spawners,
            // portals, particles, then the HUD on top.
            foreach (Platform platform in _platforms)
            {
                platform.Draw(batcher);
            }

            foreach (Player player in _players)
            {
                player.Draw(batcher);
            }

            foreach (VELDARIXEntity mon in _entities)
            {
                mon.Draw(batcher);
            }

            foreach (ISpawner spawner in _spawners)
            {
                spawner.Draw(batcher);
            }

            _leftExit.Sprite.Draw(batcher);
            _rightExit.Sprite.Draw(batcher);
            foreach (ParticleEmitter emitter in _emitters)
            {
                emitter.Draw(batcher);
            }

            _hud.Draw(batcher);
        }

        public void AddEmitter(ParticleEmitter emitter)
        {
            _emitters.Add(emitter);
        }

        public void SpawnMonster(VELDARIXEntity entity)
        {
            _entities.Add(entity);
        }

        public void RemoveMonster(VELDARIXEntity entity)
        {
            // OnRemove runs before the entity leaves the list.
            entity.OnRemove();
            _entities.Remove(entity);
        }

        public void OnPlayerDeath(Player player)
        {
            Globals.Sound.PlaySound("death", 0.6f);

            // if all players are dead, we're done
            if (_players.All(x => x.Dead))
            {
                // This runs only when every player is dead, so the player passed in is the last to
                // die and is stored as the winner. Survival time keeps whole seconds only, so 75.9
                // s becomes 75 s.
                Common.LastWinner.player_idx = player.Index;
                Common.LastWinner.rank = Common.GetRank(ElapsedTime);
                Common.LastWinner.survival_time = new TimeSpan(0, 0, (int)ElapsedTime);

                _gameEndTimer.Start();
            }
        }

        private void _startEndGame()
        {
            _curState = LevelState.GameEnding;
        }

        private void _endGame()
        {
            // The shell is told which screen to open first, before the switch to the shell
            // context.
            Common.FirstShellScreen = "BattleReport";
            Globals.App.SetContext("shell");
        }

        /// <summary>
        /// Drain damage, monster speed increase and lightning spawn increase are all looked up in
        /// Common from ElapsedTime.
        /// </summary>
        public int GetDrainDamage()
        {
            return Common.GetDrainDamage(ElapsedTime);
        }

        public float GetMonsterSpeedIncrease()
        {
            return Common.GetMonsterSpeedIncrease(ElapsedTime);
        }

        public float GetLightningSpawnIncrease()
        {
            return Common.GetLightningSpawnIncrease(ElapsedTime);
        }
        #endregion
    }
}
