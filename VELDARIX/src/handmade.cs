/*
 * Sets up the game and holds its shared tuning state. Game creates the graphics, input, screen and
 * save globals in its constructor. LoadContent then parses config.txt into Constants and the
 * per-mode difficulty values before building VELDARIXApp, which creates physics, camera and sound,
 * registers the game and shell contexts, preloads audio and enters one of them. Each frame Game
 * forwards Update and Draw to the app, which updates input, the active context and saving in that
 * order. Difficulty values hold a single-player and a multiplayer setting, and several of them
 * scale with the ranks that elapsed time reaches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Engine;

namespace VELDARIX
{
    /// <summary>
    /// Holds one value for single-player play and one for multiplayer. Value picks a slot from
    /// Common.NumPlayers at each read, so the result changes once PlayerToCharacter is filled. The
    /// parameterless constructor leaves both slots at default(T).
    /// </summary>
    public class SplitDifficulty<T>
    {
        public T Value { get { return _values[indexFromPlayers()]; } }

        public SplitDifficulty()
        {
        }

        public SplitDifficulty(T def)
        {
            // Both slots start equal, so single-player and multiplayer agree until config sets one
            // of them.
            _values[(int)eSplit.Split] = _values[(int)eSplit.Single] = def;
        }

        public void SetValue(T value, bool single_player_settings)
        {
            // The slot comes from the config section being read, not from the current player
            // count.
            _values[indexFromSettings(single_player_settings)] = value;
        }

        static int indexFromSettings(bool single_player_settings)
        {
            return single_player_settings ? (int)eSplit.Single : (int)eSplit.Split;
        }

        static int indexFromPlayers()
        {
            // there will only be 1 player when determining difficulty for a single player game.
            return (Common.NumPlayers == 1) ? (int)eSplit.Single : (int)eSplit.Split;
        }

        enum eSplit { Single, Split }

        /// <summary>
        /// Slot 0 is Single and slot 1 is Split, following the enum order.
        /// </summary>
        private T[] _values = new T[2];
    }

    public class Common
    {
        /// <summary>
        /// Thresholds are elapsed values and must stay ascending from 0, since GetRank and
        /// GetRankIncrement both rely on that order.
        /// </summary>
        public static Rank[] Ranks =
        {
            new Rank() { rank = "Trainee", threshold=0.0f },
            new Rank() { rank = "Rookie", threshold=60.0f  },
            new Rank() { rank = "Apprentice", threshold=90.0f  },
            new Rank() { rank = "Journeyman", threshold=120.0f  },
            new Rank() { rank = "Veteran", threshold=195.0f  },
            new Rank() { rank = "Sensei", threshold=300.0f  },
            new Rank() { rank = "Wizard", threshold=360.0f  },
            new Rank() { rank = "Master", threshold=400.0f  },
            new Rank() { rank = "Hero", threshold=440.0f  },
            new Rank() { rank = "Legend", threshold=480.0f  }
        };

        /// <summary>
        /// player_idx starts at -1, which matches no player index.
        /// </summary>
        public static WinnerInfo LastWinner = new WinnerInfo() { player_idx = -1 };
        public static float FallingHazardSpawnTime = -1.0f;

        public static string CurLevel = null;
        public static Dictionary<String, MonsterDef> MonsterDefs = new Dictionary<string, MonsterDef>();
        public static Dictionary<String, MonsterDef> FallingHazardDefs = new Dictionary<string, MonsterDef>();

        public static SaveGameData SaveData { get; set; }

        public static Rank GetRank(float elapsed)
        {
            // Last picks the highest rank whose threshold is reached, e.g. elapsed 100 gives
            // Apprentice (90). Elapsed must be non-negative, because when nothing matches Last
            // throws InvalidOperationException.
            return Ranks.Last(rank => rank.threshold <= elapsed);
        }

        /// <summary>
        /// Count equals the number of character kinds and is not a character itself.
        /// </summary>
        public enum PlayerTypes { Razzle = 0, Puddles = 1, Lucky = 2, Teddy = 3, Count = 4 }
        public static int PlayerToPhys(int player)
        {
            // Does a reverse lookup in PhysToPlayer by linear scan, returning the first key whose
            // value equals player in dictionary enumeration order, or -1 if there is none.
            foreach (var pair in PhysToPlayer)
            {
                if (pair.Value == player)
                    return pair.Key;
            }

            return -1;
        }

        public static Dictionary<int, int> PhysToPlayer = new Dictionary<int, int>();

        public static Dictionary<int, PlayerTypes> PlayerToCharacter = new Dictionary<int, PlayerTypes>();
        /// <summary>
        /// Counts the characters assigned to players, so it is 0 until players are added; any count
        /// other than 1 selects the multiplayer difficulty slot.
        /// </summary>
        public static int NumPlayers { get { return Common.PlayerToCharacter.Count; } }

        public static string FirstShellScreen = "splash";

        public static SplitDifficulty<int> HPGain = new SplitDifficulty<int>(100);
        public static SplitDifficulty<int> DrainIncrement = new SplitDifficulty<int>(10);
        public static SplitDifficulty<float> RecoveryTime = new SplitDifficulty<float>(0.75f);
        public static SplitDifficulty<float> MonsterHelplessTime = new SplitDifficulty<float>(5.0f);
        public static SplitDifficulty<float> MonsterSpeedIncrement = new SplitDifficulty<float>(0.0f);
        public static SplitDifficulty<float> LightningSpawnIncrement = new SplitDifficulty<float>(0.0f);

        public static float MonsterSpawnTime = 0f;

        /// <summary>
        /// Scales value by the number of ranks reached past Trainee, e.g. with value 10: elapsed
        /// 100 is below Journeyman (120), so 10 * 2 = 20; elapsed 480 or more gives 10 * 9 = 90.
        /// </summary>
        static float GetRankIncrement(float elapsed, float value)
        {
            // Starting at rank == Rookie (index 1)
            if (elapsed < Ranks[1].threshold)
                return 0;

            // The first rank whose threshold is above elapsed ends the loop, so rank_idx is the
            // index of the rank reached, the number of ranks past Trainee.
            for (var rank_idx = 0; rank_idx < (Ranks.Length - 1); ++rank_idx)
            {
                // The early return already covers elapsed below Rookie, so a match found here is
                // always at rank_idx 1 or above.
                if (elapsed < Ranks[rank_idx + 1].threshold)
                {
                    return value * rank_idx;
                }
            }

            // at last rank
            return value * (Ranks.Length - 1);
        }

        public static int GetDrainDamage(float elapsed)
        {
            // Adds the base drain to the rank-scaled amount, e.g. an increment of 10 at elapsed
            // 130 (Journeyman, index 3) gives 10 + 30 = 40.
            return (int)(DrainIncrement.Value + GetRankIncrement(elapsed, DrainIncrement.Value));
        }

        public static float GetMonsterSpeedIncrease(float elapsed)
        {
            // Returns only the rank-scaled part, with no base, so it stays 0 while the increment
            // keeps its default of 0.
            return GetRankIncrement(elapsed, MonsterSpeedIncrement.Value);
        }

        public static float GetLightningSpawnIncrease(float elapsed)
        {
            // Uses the same rank scaling as monster speed, applied to the lightning spawn
            // increment.
            return GetRankIncrement(elapsed, LightningSpawnIncrement.Value);
        }
    }

    public class VELDARIXApp : GameApp
    {
        public VELDARIXApp(ContentManager content, GraphicsDevice device)
        {
            Globals.Physics = new PhysicsSystem(Constants.Gravity);
            Globals.Camera = new Camera();
            Globals.Sound = new SoundManager();

            // Both contexts are registered before SetContext picks one by name.
            AddContext("game", new GameContext(content, device));
            AddContext("shell", new ShellContext(content, device));

            _preloadAudio();
            Globals.Sound.IsMusicLooping = true;

            if (Constants.SkipShell)
            {
                // With skip_shell set, the level comes from starting_level and play starts
                // directly in the game context.
                Common.CurLevel = Constants.StartingLvl;
                SetContext("game");
            }
            else
            {
                SetContext("shell");
            }
        }

        private void _preloadAudio()
        {
            // Music keys use verbatim strings and sound keys use escaped ones; both forms give
            // backslash-separated paths.
            Globals.Sound.LoadMusic(@"Sounds\puddles_music");
            Globals.Sound.LoadMusic(@"Sounds\lucky_music");
            Globals.Sound.LoadMusic(@"Sounds\razzle_music");
            Globals.Sound.LoadMusic(@"Sounds\teddy_music");
            Globals.Sound.LoadMusic(@"Sounds\shell_music");
            Globals.Sound.LoadMusic(@"Sounds\sudden_death");

            Globals.Sound.LoadSound("sounds\\click");
            Globals.Sound.LoadSound("sounds\\jump");
            Globals.Sound.LoadSound("sounds\\hover");
            Globals.Sound.LoadSound("sounds\\death");
            Globals.Sound.LoadSound("sounds\\player_damage");
            Globals.Sound.LoadSound("sounds\\lightning_damage");
            Globals.Sound.LoadSound("sounds\\start");
        }

        public override void Draw(GameTime gameTime)
        {
            // The screen is cleared each frame before the active context draws.
            Globals.Graphics.GraphicsDevice.Clear(Color.CornflowerBlue);
            GetContext().Draw(gameTime);

        }

        public override void Update(GameTime gameTime)
        {
            // Input is updated first so the active context sees this frame's input; saving is
            // updated after the context.
            if (Globals.Input != null)
                Globals.Input.Update(gameTime);

            GetContext().Update(gameTime);
            Globals.Save.Update();
        }
    };

    public class Game : Microsoft.Xna.Framework.Game
    {
        public Game()
        {
            // A 1280 by 720 back buffer is requested, and the globals made here exist before
            // LoadContent runs.
            Globals.Graphics = new GraphicsDeviceManager(this);
            Globals.Graphics.PreferredBackBufferHeight = 720;
            Globals.Graphics.PreferredBackBufferWidth = 1280;

            Globals.Content = Content;
            Globals.Input = new InputSystem();
            Globals.ScreenManager = new ScreenManager();           
            Globals.Save = new Save();

            Content.RootDirectory = @"Content";
            // The gamer services component is updated and drawn by base.Update and base.Draw along
            // with the other components.
            this.Components.Add(new GamerServicesComponent(this));
        }

        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// We can't use Engine/Utility.LoadFile since config.txt is copied to the bin folder
        /// instead of Content. 
        /// </summary>
        private void LoadConfigFile()
        {
            using (var stream = TitleContainer.OpenStream("Content/config.txt"))
            {
                using (var reader = new System.IO.StreamReader(stream))
                {
                    // Settings start in the single-player slot. After a begin_multi_player_section
                    // line, every later setting goes to the multiplayer slot, since no line
                    // switches back.
                    var is_single_player = true;
                    char[] reader_split = { ' ', '\t' };
                    var line = reader.ReadLine();
                    while (line != null)
                    {
                        // Only leading spaces and tabs are removed, so indented lines still match
                        // their keys.
                        line = line.TrimStart(reader_split);

                        // Section marker lines carry no setting and are skipped; unknown lines
                        // fall through every test and are ignored.
                        if (line.StartsWith("begin_level_sections") ||
                            line.StartsWith("end_level_sections") ||
                            line.StartsWith("begin_single_player_section"))
                        {
                        }
                        else if (line.StartsWith("begin_multi_player_section"))
                        {
                            is_single_player = false;
                        }
                        /**** Constants ****/
                        else if (line.StartsWith("player_height"))
                        {
                            // Keys match by prefix and the value is the second token. Exactly one
                            // space or tab must follow the key, because Split keeps empty tokens
                            // and a doubled separator would leave the value empty. Height and
                            // width are given in pixels and divided by PixelsPerMeter into world
                            // units.
                            Constants.PlayerHeight = Utility.ConvertDouble(line.Split(reader_split)[1]) / Engine.Constants.PixelsPerMeter;
                        }
                        else if (line.StartsWith("player_width"))
                        {
                            Constants.PlayerWidth = Utility.ConvertDouble(line.Split(reader_split)[1]) / Engine.Constants.PixelsPerMeter;
                        }
                        else if (line.StartsWith("player_accel"))
                        {
                            Constants.PlayerAcceleration = Utility.ConvertDouble(line.Split(reader_split)[1]);
                        }
                        else if (line.StartsWith("player_deaccel"))
                        {
                            Constants.PlayerDeacceleration = Utility.ConvertDouble(line.Split(reader_split)[1]);
                        }
                        else if (line.StartsWith("player_max_speed"))
                        {
                            Constants.PlayerMaxSpeed = Utility.ConvertDouble(line.Split(reader_split)[1]);
                        }
                        else if (line.StartsWith("player_jump_accel"))
                        {
                            Constants.PlayerJumpAccel = Utility.ConvertDouble(line.Split(reader_split)[1]);
                        }
                        else if (line.StartsWith("player_jump_movement_penalty"))
                        {
                            Constants.PlayerJumpMovementPenalty = Utility.ConvertDouble(line.Split(reader_split)[1]);
                        }
                        else if (line.StartsWith("player_player_damage"))
                        {
                            // This value goes through Convert.ToInt32, so it must be a whole
                            // number, unlike the decimal settings around it.
                            Constants.PlayerOnPlayerDamage = Convert.ToInt32(line.Split(reader_split)[1]);
                        }
                        else if (line.StartsWith("ground_friction"))
                        {
                            Constants.GroundFriction = Utility.ConvertDouble(line.Split(reader_split)[1]);
                        }
                        else if (line.StartsWith("starting_level"))
                        {
                            // The level name is taken as the raw second token.
                            Constants.StartingLvl = line.Split(reader_split)[1];
                        }
                        else if (line.StartsWith("gravity"))
                        {
                            Constants.Gravity = Utility.ConvertDouble(line.Split(reader_split)[1]);
                        }
                        else if (line.StartsWith("skip_shell"))
                        {
                            // The key alone turns this on; any value after it is ignored.
                            Constants.SkipShell = true;
                        }
                        else if (line.StartsWith("num_debug_players"))
                        {
                            Constants.NumDebugPlayers = Convert.ToInt32(line.Split(reader_split)[1]);
                        }
                        else if (line.StartsWith("drain_damage_increment"))
                        {
                            // These difficulty settings go to the slot chosen by the section being
                            // read.
                            Common.DrainIncrement.SetValue(Convert.ToInt32(line.Split(reader_split)[1]),
                                                       is_single_player);
                        }
                        else if (line.StartsWith("hp_gain"))
                        {
                            Common.HPGain.SetValue(Convert.ToInt32(line.Split(reader_split)[1]), is_single_player);
                        }
                        else if (line.StartsWith("player_recovery_time"))
                        {
                            Common.RecoveryTime.SetValue(Utility.ConvertDouble(line.Split(reader_split)[1]),
                                                         is_single_player);
                        }
                        else if (line.StartsWith("monster_helpless_time"))
                        {
                            Common.MonsterHelplessTime.SetValue(Utility.ConvertDouble(line.Split(reader_split)[1]),
                                                                is_single_player);
                        }
                        else if (line.StartsWith("monster_speed_increment"))
                        {
                            Common.MonsterSpeedIncrement.SetValue(Utility.ConvertDouble(line.Split(reader_split)[1]),
                                                                    is_single_player);
                        }
                        else if (line.StartsWith("lightning_spawn_increment"))
                        {
                            Common.LightningSpawnIncrement.SetValue(
                                Utility.ConvertDouble(line.Split(reader_split)[1]), is_single_player);
                        }
                        line = reader.ReadLine();
                    }
                }
            }
        }

        protected override void LoadContent()
        {
            // The config must be read before VELDARIXApp is built, since its constructor reads
            // Constants and creates physics with the configured gravity.
            LoadConfigFile();
            Globals.App = new VELDARIXApp(Content, GraphicsDevice);
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            // The app updates before base.Update, which then updates the registered components.
            Globals.App.Update(gameTime);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            Globals.App.Draw(gameTime);
            base.Draw(gameTime);
        }
    };

    public enum Direction { Left = 0, Right = 1 }

    enum PlayerAnimation { pa_Idle = 0, pa_Run = 1, pa_Jump = 2, pa_Stun = 3, pa_Death = 4 }

    public struct SaveGameData
    {
        public float first_highscore;
        public float second_highscore;
        public float third_highscore;
    }

    public struct Tile
    {
        public bool bPlatform;
        public bool bSpawner;
    }
}
