/*
 * Drives whole play sessions through the shared game fixture and checks the results by reading the
 * level's private state through reflection helpers. Each test starts a level with StartLevel,
 * plays past the count-in, moves entities or feeds input by hand, and then plays on until an
 * expected state appears or a time limit ends. SpawnMonster and PlayUntil are the two building
 * blocks: one places a monster exactly where a scenario needs it, and the other steps 1/60 s
 * frames while polling a condition. One test also plugs a virtual SDL2 joystick into the gamepad
 * layer and must detach it again in a finally block, so that later tests see no extra pad.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;
using static VELDARIX.Tests.GameFixture;

namespace VELDARIX.Tests
{
    /// <summary>Playing a level: the level as the file builds it, players, monsters, hazards, drain, pause.</summary>
    [Collection("game")]
    public class PlayTests
    {
        /// <summary>
        /// The tests in the "game" collection share one GameFixture instance, and xUnit runs them
        /// one at a time, so state that one test leaves behind can reach the next.
        /// </summary>
        readonly GameFixture _game;
        public PlayTests(GameFixture game) { _game = game; }

        /// <summary>
        /// These accessors read private level fields by name, so renaming one of those fields
        /// breaks the tests only when they run, not when they compile.
        /// </summary>
        static List<VELDARIXEntity> Entities(Level level) { return Field<List<VELDARIXEntity>>(level, "_entities"); }
        static List<Platform> Platforms(Level level) { return Field<List<Platform>>(level, "_platforms"); }
        static List<ISpawner> Spawners(Level level) { return Field<List<ISpawner>>(level, "_spawners"); }
        static Hud HudOf(Level level) { return Field<Hud>(level, "_hud"); }
        /// <summary>
        /// Follows a chain of fields from the HUD to its notify text and then to the string shown
        /// on screen.
        /// </summary>
        static string Notice(Level level) { return Field<HudText>(Field<NotifyText>(HudOf(level), "_notifyText"), "_text").Text; }
        static string AnimName(Sprite sprite) { return Field<string>(sprite.Texture, "_name"); }
        /// <summary>
        /// Writes the level clock straight through reflection, so a test can jump to a rank
        /// boundary such as 59.95 s without playing a full minute.
        /// </summary>
        static void SetElapsed(Level level, float seconds) { typeof(Level).GetProperty("ElapsedTime").SetValue(level, seconds); }

        /// <summary>Makes a monster through one of the level's spawners, then puts it where the test wants it.</summary>
        static Monster SpawnMonster(Level level, Vector2 pos, int direction, float? speed = null)
        {
            // Each OnSpawn call makes one monster; the line below takes the last entity, so it
            // relies on the new monster being appended to the entity list.
            Spawners(level).OfType<MonsterSpawner>().First().OnSpawn();
            var monster = (Monster)Entities(level).Last();
            monster.Position = pos;
            // Clears any velocity given at spawn, so the monster starts moving only under its own
            // patrol logic from the chosen spot.
            monster.Physics.Velocity = Vector2.Zero;
            monster.Direction = direction;
            // With a null speed the monster keeps the spawner's speed; passing 0 leaves it
            // standing still, which the stomp and bump scenarios need.
            if (speed != null) monster.Speed = (float)speed;
            return monster;
        }

        /// <summary>Plays frame by frame until the condition holds or the time runs out.</summary>
        static bool PlayUntil(Func<bool> condition, float seconds)
        {
            // Checks the condition before each frame and once more after the loop; for example, 2
            // seconds gives 120 frames of 1/60 s and 121 checks, and 0.5 s gives 30 frames.
            for (int i = 0; i < seconds * 60; i++)
            {
                if (condition()) return true;
                Play(1 / 60f);
            }
            return condition();
        }

        [Fact]
        public void A_level_file_builds_platforms_spawners_portals_players_and_hud_then_counts_in()
        {
            _game.Do(() =>
            {
                // The file named "razzle" produces a level called "Jungle"; these asserts pin down
                // the platform layout, spawner count, exit portal, player start, HUD entries and
                // music that this file yields.
                var level = StartLevel("razzle", Common.PlayerTypes.Razzle);
                Assert.Equal("Jungle", level.LevelName);
                var platforms = Platforms(level).Select(p => p.Position).ToList();
                Assert.Equal(3, platforms.Count);
                Assert.Contains(platforms, p => Math.Abs(p.X - 8.84f) < 0.01f && Math.Abs(p.Y - 3.03f) < 0.01f);
                Assert.Equal(2, Platforms(level).Count(p => Math.Abs(p.Position.Y - 5.03f) < 0.01f));
                Assert.Equal(2, Spawners(level).OfType<MonsterSpawner>().Count());
                Assert.NotNull(Field<ExitPortal>(level, "_leftExit"));

                var player = Assert.IsType<Razzle>(level.PlayerList.Single());
                Assert.Equal(new Vector2(4, 1.6f), player.Position);
                Assert.Single(Field<IDictionary>(HudOf(level), "_hpBars"));
                Assert.Single(Field<IDictionary>(HudOf(level), "_portraits"));
                Assert.Equal("razzle_music", MediaPlayer.Queue.ActiveSong.Name);

                // Traces the count-in: control is off at the start, "READY?" shows at 0.55 s and
                // "GO!" at 1.55 s, and control is on by 1.85 s, which is why other tests play 1.9
                // s before acting.
                Assert.False(level.AllowPlayerControl);
                Play(0.55f);
                Assert.Equal("READY?", Notice(level));
                Play(1.0f);
                Assert.Equal("GO!", Notice(level));
                Assert.False(level.AllowPlayerControl);
                Play(0.3f);
                Assert.True(level.AllowPlayerControl);
                // The player starts at y 1.6 and must have dropped onto the ground at about 1.5 by
                // the end of the count-in.
                Assert.InRange(player.Position.Y, 1.45f, 1.55f);    // standing on the ground
            });
        }

        [Fact]
        public void The_player_accelerates_decelerates_jumps_and_faces_the_way_it_moves()
        {
            _game.Do(() =>
            {
                var level = StartLevel("razzle", Common.PlayerTypes.Lucky);
                // 1.9 s is just past the point at which player control turns on.
                Play(1.9f);
                var player = level.PlayerList[0];
                Assert.Same(player.Animations[PlayerAnimation.pa_Idle], player.Sprite.Texture);

                float ground = player.Position.Y;
                player.Input.onPressed(0, ButtonEventID.btn_A);
                // After 0.2 s the jump must already be more than 1 m above the ground, and after
                // 1.2 s more the player must have landed at the same height to two decimals.
                Play(0.2f);
                Assert.True(player.Position.Y > ground + 1);
                Assert.Same(player.Animations[PlayerAnimation.pa_Jump], player.Sprite.Texture);
                Play(1.2f);
                Assert.Equal(ground, player.Position.Y, 2);
                Assert.False(player.IsJumping);

                player.MoveDir = new Vector2(1, 0);
                Play(0.1f);
                // After 0.1 s the speed must lie strictly between standing and top speed, which
                // proves acceleration is gradual; by 0.6 s it must equal PlayerMaxSpeed to three
                // decimals.
                Assert.InRange(player.Physics.Velocity.X, 0.5f, Constants.PlayerMaxSpeed - 0.5f);
                Play(0.5f);
                Assert.Equal(Constants.PlayerMaxSpeed, player.Physics.Velocity.X, 3);
                Assert.Same(player.Animations[PlayerAnimation.pa_Run], player.Sprite.Texture);
                // A flipped sprite means the player faces right, and an unflipped one faces left
                // (checked further down).
                Assert.True(player.Sprite.Flipped);

                player.MoveDir = Vector2.Zero;
                Play(0.05f);
                // Letting go slows the player over time instead of stopping it at once; 0.55 s
                // after release the speed must be exactly 0 and the idle animation back.
                Assert.InRange(player.Physics.Velocity.X, 0.5f, Constants.PlayerMaxSpeed - 0.5f);
                Play(0.5f);
                Assert.Equal(0, player.Physics.Velocity.X);
                Assert.Same(player.Animations[PlayerAnimation.pa_Idle], player.Sprite.Texture);

                player.MoveDir = new Vector2(-1, 0);
                Play(0.2f);
                Assert.False(player.Sprite.Flipped);
                Assert.True(player.Physics.Velocity.X < 0);

                // A D-pad direction held on a connected pad moves the player while its thumbstick rests.
                int pad = SDL_JoystickAttachVirtual(1, 6, 15, 0);   // a game controller: 6 axes, 15 buttons
                // SDL addresses a device by its index when it is opened or detached, but by its
                // instance ID once it is open, which is why the cleanup uses
                // SDL_JoystickInstanceID.
                IntPtr joystick = SDL_JoystickOpen(pad);
                // Registers the new device with the gamepad layer through a non-public static
                // method, so its buttons are read like a real pad's.
                typeof(GamePad).GetMethod("AddDevice", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { pad });
                try
                {
                    SDL_JoystickSetVirtualButton(joystick, 14, 1);    // D-pad right
                    // SDL_JoystickUpdate makes the virtual button change visible to readers of the
                    // joystick state before the frames run.
                    SDL_JoystickUpdate();
                    Run(0.3f);
                    Assert.True(player.Physics.Velocity.X > 0);
                }
                finally
                {
                    // Cleanup runs in reverse order (unregister from GamePad, close, detach), so a
                    // failed assert cannot leave a phantom pad connected for later tests.
                    typeof(GamePad).GetMethod("RemoveDevice", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { SDL_JoystickInstanceID(joystick) });
                    SDL_JoystickClose(joystick);
                    SDL_JoystickDetachVirtual(pad);
                }
            });
        }

        /// <summary>
        /// The shared-object name of SDL2 as the Linux loader resolves it; each import below binds
        /// to that library by its exported function name.
        /// </summary>
        const string SDL = "libSDL2-2.0.so.0";
        [DllImport(SDL)] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(SDL)] static extern int SDL_JoystickDetachVirtual(int device_index);
        [DllImport(SDL)] static extern IntPtr SDL_JoystickOpen(int device_index);
        [DllImport(SDL)] static extern void SDL_JoystickClose(IntPtr joystick);
        [DllImport(SDL)] static extern int SDL_JoystickInstanceID(IntPtr joystick);
        [DllImport(SDL)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(SDL)] static extern void SDL_JoystickUpdate();

        [Fact]
        public void Spawners_make_monsters_on_their_timer_round_robin_with_the_spawn_animation()
        {
            _game.Do(() =>
            {
                var level = StartLevel("razzle", Common.PlayerTypes.Razzle);
                var spawner = Spawners(level).OfType<MonsterSpawner>().First();
                // At 7.2 s no monster exists yet and the spawner's animation is idle; by 7.4 s it
                // plays, and by 7.85 s each of the two spawners has made one monster.
                Play(1.8f + 5.4f);
                Assert.Empty(Entities(level));
                Assert.False(Field<bool>(spawner.Sprite.Texture, "_bPlaying"));
                Play(0.2f);
                Assert.True(Field<bool>(spawner.Sprite.Texture, "_bPlaying"));
                Play(0.45f);
                var first = Entities(level).OfType<Monster>().ToList();
                Assert.Equal(2, first.Count);
                Assert.All(first, m => Assert.Equal("bat_fly", AnimName(m.Sprite)));
                // The two first monsters head in opposite directions, in entity order 1 then -1.
                Assert.Equal(new[] { 1, -1 }, first.Select(m => m.Direction));
                Play(6);
                // Six seconds later the two newest entities are mice rather than bats, which shows
                // the spawners cycle through monster types.
                Assert.Equal(new[] { "mouse_walk", "mouse_walk" }, Entities(level).Skip(Entities(level).Count - 2).Select(m => AnimName(m.Sprite)));
            });
        }

        [Fact]
        public void Monsters_patrol_turn_at_each_other_leave_through_portals_and_hurt_from_the_side()
        {
            _game.Do(() =>
            {
                var level = StartLevel("razzle", Common.PlayerTypes.Razzle);
                Play(1.9f);
                var player = level.PlayerList[0];

                // Two monsters 3 m apart walk toward each other; within 2 s both must have turned
                // around while still in the same left-to-right order, so they reversed on contact
                // instead of passing through each other.
                var left = SpawnMonster(level, new Vector2(9, 1.45f), 1);
                var right = SpawnMonster(level, new Vector2(12, 1.45f), -1);
                Play(0.2f);
                Assert.Equal(left.Speed, left.Physics.Velocity.X, 1);
                Assert.True(PlayUntil(() => left.Direction == -1 && right.Direction == 1, 2));
                Assert.True(left.Position.X < right.Position.X);

                // At x 2.9 and heading left, this monster walks into the left exit and must be
                // gone from the entity list within 2 s.
                var leaving = SpawnMonster(level, new Vector2(2.9f, 1.45f), -1);
                Assert.True(PlayUntil(() => !Entities(level).Contains(leaving), 2));

                int hp = player.HP;
                // This monster starts to the right of the player at x 4 and walks left into it, so
                // the damage comes from the side and the knockback points to negative x.
                var walker = SpawnMonster(level, new Vector2(5.5f, 1.45f), -1);
                Assert.True(PlayUntil(() => player.HP < hp, 2));
                Assert.Equal(hp - walker.Power, player.HP);
                Assert.True(player.Stunned);
                Assert.True(player.Recovering);
                Assert.True(player.Physics.Velocity.X < 0);      // knocked away from the monster
                // While recovering, the sprite's alpha drops below 0.5 within half a second; once
                // recovery ends it is back to fully opaque.
                Assert.True(PlayUntil(() => player.Sprite.Alpha < 0.5f, 0.5f));
                Assert.True(PlayUntil(() => !player.Recovering, 2));
                Assert.Equal(1, player.Sprite.Alpha, 2);
            });
        }

        [Fact]
        public void Stomping_kills_a_monster_and_bumping_its_platform_makes_it_helpless_until_it_gets_up()
        {
            _game.Do(() =>
            {
                var level = StartLevel("razzle", Common.PlayerTypes.Razzle);
                Play(1.9f);
                var player = level.PlayerList[0];

                // A still monster at x 14 with the player dropped from y 3.2 gives a landing
                // straight on top; HP is set to 500 so the stomp reward can be seen as HP above
                // 500.
                var stomped = SpawnMonster(level, new Vector2(14, 1.45f), 1, 0);
                player.Physics.Position = new Vector2(14, 3.2f);
                player.HP = 500;
                // The emitter count is taken before the stomp, so an increase afterwards proves
                // that the kill started a particle effect.
                int emitters = Field<IList>(level, "_emitters").Count;
                Assert.True(PlayUntil(() => !stomped.Alive, 1));
                Assert.True(player.HP > 500);
                Assert.True(player.Physics.Velocity.Y > 0);       // bounced off
                Assert.True(Field<IList>(level, "_emitters").Count > emitters);
                Assert.True(PlayUntil(() => !Entities(level).Contains(stomped), 3));   // falls out of the level

                var middle = Platforms(level).Single(p => Math.Abs(p.Position.Y - 3.03f) < 0.01f);
                // The monster stands still on the middle platform (top near y 3.03) directly above
                // the player, so a jump hits the platform under the monster's feet.
                var monster = SpawnMonster(level, new Vector2(8.34f, 3.7f), 1, 0);
                player.Physics.Position = new Vector2(8.34f, 1.5f);
                Play(1.0f);
                Assert.False(monster.Stunned);
                player.Input.onPressed(0, ButtonEventID.btn_A);
                Assert.True(PlayUntil(() => monster.Stunned, 0.5f));
                // Finds the platform piece whose X matches the bump point by reading the backing
                // fields of the piece's auto-properties, then checks that only that piece
                // animates.
                var piece = Field<IList>(middle, "_pieces").Cast<object>().Single(p => Math.Abs(Field<Vector2>(p, "<Position>k__BackingField").X - 8.34f) < 0.01f);
                Assert.True(Field<IPointAnimation>(piece, "<Animation>k__BackingField").IsPlaying);

                // Half a second before the helpless time ends the monster is still stunned; within
                // 1.5 s more it must stand up again alive.
                Play(Common.MonsterHelplessTime.Value - 0.5f);
                Assert.True(monster.Stunned);
                Assert.True(PlayUntil(() => !monster.Stunned, 1.5f));   // got up
                Assert.True(monster.Alive);

                player.Input.onPressed(0, ButtonEventID.btn_A);
                Assert.True(PlayUntil(() => monster.Stunned, 0.5f));
                Play(1.0f);
                // Places the player on the platform left of the helpless monster and walks it
                // right, so side contact happens while the monster is still stunned.
                player.Physics.Position = new Vector2(7.2f, 3.9f);
                player.MoveDir = new Vector2(1, 0);
                Assert.True(PlayUntil(() => !monster.Alive, 2));        // touching a helpless monster kills it
            });
        }

        [Fact]
        public void Lightning_falls_at_a_living_player_hurts_it_and_comes_faster_at_higher_ranks()
        {
            _game.Do(() =>
            {
                var level = StartLevel("lucky", Common.PlayerTypes.Lucky);
                // Only the "lucky" level has a lightning spawner; its starting SpawnTime is read
                // from the auto-property backing field as a baseline.
                var spawner = Spawners(level).OfType<FallingHazardSpawner>().Single();
                float initial = Field<float>(spawner, "<SpawnTime>k__BackingField");
                var player = level.PlayerList[0];
                // The first bolt must appear within the count-in plus one spawn interval plus 0.1
                // s of slack; its horizontal velocity points toward the player and it falls.
                Assert.True(PlayUntil(() => Entities(level).OfType<FallingHazard>().Any(), 1.8f + initial + 0.1f));
                var hazard = Entities(level).OfType<FallingHazard>().Single();
                Assert.Equal(Math.Sign(player.Position.X - hazard.Position.X), Math.Sign(hazard.Physics.Velocity.X));
                Assert.True(hazard.Physics.Velocity.Y < 0);

                int hp = player.HP;
                hazard.Position = player.Position + new Vector2(0, 2);
                hazard.Physics.Velocity = new Vector2(0, -3);
                Assert.True(PlayUntil(() => !hazard.Alive, 1));
                // The range allows one drain tick to land in the same frames as the bolt, so HP
                // lies between the hazard damage alone and hazard damage plus one drain.
                Assert.InRange(player.HP, hp - hazard.Power - Common.GetDrainDamage(level.ElapsedTime), hp - hazard.Power);

                // Jumping the clock to 200 s lets the next spawn shorten the interval by
                // GetLightningSpawnIncrease for that time, checked to one decimal.
                SetElapsed(level, 200);
                Assert.True(PlayUntil(() => Field<float>(spawner, "<SpawnTime>k__BackingField") < initial, initial + 0.5f));
                Assert.Equal(initial - Common.GetLightningSpawnIncrease(level.ElapsedTime), Field<float>(spawner, "<SpawnTime>k__BackingField"), 1);

                Assert.Empty(Spawners(StartLevel("razzle", Common.PlayerTypes.Lucky)).OfType<FallingHazardSpawner>());   // razzle has no lightning
            });
        }

        [Fact]
        public void Health_drains_each_second_ranks_flash_sudden_death_plays_and_the_end_opens_the_report()
        {
            _game.Do(() =>
            {
                var level = StartLevel("razzle", Common.PlayerTypes.Puddles);
                Play(1.9f);
                var player = level.PlayerList[0];
                // At 2.7 s no drain has hit yet; by 3.0 s exactly one tick of GetDrainDamage for
                // the current time has been taken from 1000.
                Play(0.8f);
                Assert.Equal(1000, player.HP);
                Play(0.3f);
                Assert.Equal(1000 - Common.GetDrainDamage(level.ElapsedTime), player.HP);

                // Starting 0.05 s before the 60 s mark and playing 0.1 s crosses it, which must
                // show "Rookie!" and start the HUD flash; the same trick at 360 s shows "Wizard!"
                // and switches to the sudden_death song.
                SetElapsed(level, 59.95f);
                Play(0.1f);
                Assert.Equal("Rookie!", Notice(level));
                Assert.True(Field<FloatLERPAnimation>(HudOf(level), "_flashAnimation").IsPlaying);

                SetElapsed(level, 359.95f);
                Play(0.1f);
                Assert.Equal("Wizard!", Notice(level));
                Assert.Equal("sudden_death", MediaPlayer.Queue.ActiveSong.Name);

                player.HP = 500;                            // the HP bar crops its texture to its own width
                Play(2);
                var bar = Field<IDictionary>(HudOf(level), "_hpBars")[player];
                var source = Field<Rectangle>(bar, "_source");
                Assert.Equal(Field<Rectangle>(bar, "_dest").Width, source.Width);
                // At half HP the bar's source rectangle is as wide as its destination and ends at
                // the texture's right edge, within one pixel, so the bar shows the right-hand end
                // of its texture.
                Assert.InRange(source.Right, Field<Texture2D>(bar, "_tex").Width - 1, Field<Texture2D>(bar, "_tex").Width);

                player.HP = 10;
                // Damage of 50 against 10 HP kills the player; 1.9 s later the game is still
                // running, and by 2.1 s the shell has opened the battle report.
                player.TakeDamage(50);
                Assert.True(player.Dead);
                Play(1.9f);
                Assert.IsType<GameContext>(Globals.App.GetContext());
                Play(0.2f);
                Assert.IsType<ShellContext>(Globals.App.GetContext());
                Assert.Equal("battlereport", Screen);
            });
        }

        /// <summary>
        /// Reads the name of the entry under the cursor of the screen that has focus.
        /// </summary>
        static string PauseChoice { get { return Field<VELDARIXCursor>(Globals.ScreenManager.FocusScreen, "_cursor").CurrentSelection.Name; } }

        [Fact]
        public void Start_pauses_and_the_pause_menu_resumes_or_quits()
        {
            _game.Do(() =>
            {
                var level = StartLevel("razzle", Common.PlayerTypes.Teddy);
                Play(1.9f);
                var player = level.PlayerList[0];
                player.Input.onPressed(0, ButtonEventID.btn_Start);
                Assert.True(Context.Paused);
                Assert.Equal("pause", Screen);
                float elapsed = level.ElapsedTime;
                // A full second of play while paused must leave ElapsedTime unchanged and player
                // control off.
                Play(1);
                Assert.Equal(elapsed, level.ElapsedTime);
                Assert.False(level.AllowPlayerControl);

                Assert.Equal("return to game", PauseChoice);
                // The cursor wraps around both ways between the two entries; after the final Up
                // the cursor rests on "return to game", so A resumes play and no shell screen
                // stays open.
                Press(ButtonEventID.btn_Down);
                Assert.Equal("quit", PauseChoice);
                Press(ButtonEventID.btn_Down);
                Assert.Equal("return to game", PauseChoice);
                Press(ButtonEventID.btn_Up);
                Assert.Equal("quit", PauseChoice);
                Press(ButtonEventID.btn_Up);
                Press(ButtonEventID.btn_A);
                Assert.False(Context.Paused);
                Assert.Null(Screen);
                Play(0.5f);
                Assert.True(level.ElapsedTime > elapsed);

                // A second pause, then Down and A choose "quit", which leaves the level for the
                // shell's title screen.
                player.Input.onPressed(0, ButtonEventID.btn_Start);
                Press(ButtonEventID.btn_Down);
                Press(ButtonEventID.btn_A);
                Assert.IsType<ShellContext>(Globals.App.GetContext());
                Assert.Equal("title", Screen);
            });
        }

        [Fact]
        public void Four_players_play_and_landing_on_another_hurts_it_while_side_contact_knocks_both_apart()
        {
            _game.Do(() =>
            {
                var level = StartLevel("razzle", Common.PlayerTypes.Razzle, Common.PlayerTypes.Puddles, Common.PlayerTypes.Lucky, Common.PlayerTypes.Teddy);
                Assert.Equal(4, level.PlayerList.Count);
                Assert.Equal(4, Field<IDictionary>(HudOf(level), "_hpBars").Count);
                Play(1.9f);
                var top = level.PlayerList[0];
                var bottom = level.PlayerList[1];

                // Player 1 is dropped from y 3.1 at x 14 onto player 2; the player below loses
                // exactly PlayerOnPlayerDamage and the one on top bounces upward.
                top.Physics.Position = new Vector2(14, 3.1f);
                int hp = bottom.HP;
                Assert.True(PlayUntil(() => bottom.HP < hp, 1));
                Assert.Equal(hp - Constants.PlayerOnPlayerDamage, bottom.HP);
                Assert.True(top.Physics.Velocity.Y > 0);

                // Player 1 is put on the ground at x 12.6 and player 2 walks left into it, so
                // after the stun player 1, on the left, moves left and player 2 moves right.
                top.Physics.Position = new Vector2(12.6f, 1.5f);
                top.Physics.Velocity = Vector2.Zero;
                Play(0.4f);
                Assert.False(bottom.Stunned);
                bottom.MoveDir = new Vector2(-1, 0);
                Assert.True(PlayUntil(() => top.Stunned && bottom.Stunned, 1.5f));
                Assert.True(top.Physics.Velocity.X < 0);
                Assert.True(bottom.Physics.Velocity.X > 0);

                // A lethal hit leaves the death animation: no stun, no recovery; while others play on, the death particles fade.
                var victim = level.PlayerList[2];
                victim.HP = 10;
                // A monster 1.5 m left of the victim walks right into it; with 10 HP the hit is
                // lethal.
                SpawnMonster(level, new Vector2(victim.Position.X - 1.5f, 1.45f), 1);
                Assert.True(PlayUntil(() => victim.Dead, 2));
                Assert.Same(victim.Animations[PlayerAnimation.pa_Death], victim.Sprite.Texture);
                Assert.False(victim.Stunned);
                Assert.False(victim.Recovering);
                Play(0.3f);
                var particles = Field<List<Particle>>(Field<IList>(level, "_emitters").OfType<Effects.DeathEffectEmitter>().Single(), "_particles");
                // 0.3 s after death, at least one particle of the level's single death emitter has
                // faded below 0.15 alpha while the other players keep playing.
                Assert.True(particles.Min(p => Field<float>(p, "<Alpha>k__BackingField")) < 0.15f);
            });
        }
    }
}
