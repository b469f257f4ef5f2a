/*
 * Checks that the shipped Content/config.txt sets the game's constants and per-player-count
 * values, that the skip-shell setting builds an app straight into a level, and that LevelReader
 * turns keyword lines and tile rows into metres, vectors, monster definitions and a grid. Every
 * test runs on the fixture's game thread through Do, because it needs the game's content, device
 * and globals. The player count that the config and level sections consult comes from
 * Common.PlayerToCharacter, which Players fills.
 */
using System.IO;
using System.Linq;
using System.Text;
using Engine;
using Microsoft.Xna.Framework;
using Xunit;
using static VELDARIX.Tests.GameFixture;

namespace VELDARIX.Tests
{
    /// <summary>Content/config.txt as Game.LoadConfigFile reads it, and LevelReader's file rules.</summary>
    [Collection("game")]
    public class ConfigAndLevelFileTests
    {
        readonly GameFixture _game;
        public ConfigAndLevelFileTests(GameFixture game) { _game = game; }

        [Fact]
        public void Config_sets_the_tunables_with_single_and_multi_player_sections()
        {
            _game.Do(() =>
            {
                // Sizes are written as pixels over 70, the same scale at which the level reader
                // turns 140 into 2 metres below.
                Assert.Equal(70 / 70f, Constants.PlayerHeight, 4);
                Assert.Equal(56 / 70f, Constants.PlayerWidth, 4);
                Assert.Equal(16f, Constants.PlayerJumpAccel);
                Assert.Equal(1.2f, Constants.PlayerJumpMovementPenalty);
                Assert.Equal(-45f, Constants.Gravity);
                Assert.Equal("razzle", Constants.StartingLvl);
                Assert.False(Constants.SkipShell);

                // The same config yields different HPGain and DrainIncrement for one player and
                // for more, so each Players call switches which section's value is read.
                Players(1);
                Assert.Equal(100, Common.HPGain.Value);
                Assert.Equal(5, Common.DrainIncrement.Value);
                Players(2);
                Assert.Equal(80, Common.HPGain.Value);
                Assert.Equal(8, Common.DrainIncrement.Value);
            });
        }

        [Fact]
        public void Skip_shell_starts_the_starting_level_with_the_debug_players()
        {
            _game.Do(() =>
            {
                // The fixture's app and physics world are kept so the finally block can put them
                // back after a second app has been built.
                var app = Globals.App;
                var physics = Globals.Physics;
                Constants.SkipShell = true;
                Constants.NumDebugPlayers = 2;
                try
                {
                    // Cleared so the debug player count, not an earlier test's picks, decides who
                    // plays; two debug players give Razzle then Puddles.
                    Common.PlayerToCharacter.Clear();
                    var direct = new VELDARIXApp(_game.Game.Content, _game.Game.GraphicsDevice);
                    var context = Assert.IsType<GameContext>(direct.GetContext());
                    Assert.Equal(Constants.StartingLvl, Common.CurLevel);
                    Assert.Equal(new[] { typeof(Razzle), typeof(Puddles) }, context.CurrentLevel.PlayerList.Select(p => p.GetType()));
                    context.LeaveContext();
                }
                finally
                {
                    Constants.SkipShell = false;
                    Constants.NumDebugPlayers = 1;
                    Globals.Physics = physics;
                    Globals.App = app;
                    Shell("title");
                }
            });
        }

        static LevelReader Read(string text)
        {
            // The stream is disposed as soon as the constructor returns, so everything asserted on
            // the reader must be read during construction.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
                return new LevelReader(stream);
        }

        /// <summary>
        /// Lengths are pixels at 70 per metre: 140 gives TileWidth 2, 35 gives 0.5, and
        /// vertical_spacing 70 gives 1. Numbered position keys are one-based (playerpos_3 fills
        /// index 2), left and right map to 0 and 1, and a tab-indented line is still read.
        /// </summary>
        const string Layout =
            "tile_width 140\n\ttile_height 35\ntile_img tile\nlvl_background bg_teddy\nvertical_spacing 70\n" +
            "spawner_anim spawner\nspawner_left_pos 2 6.5\nspawner_right_pos 15 6\nexit_portal_left_pos 2.2 1.5\nexit_portal_right_pos 16 1.5\n" +
            "playerpos_3 6.5 1.6\nsong teddy_music\nlevel_name Test\nmonster cat 1.5 70\nmonster bee 2 30\n" +
            "// a comment line is no row\n" +
            "0..x\n" +
            "..00\n" +
            "....\n";

        [Fact]
        public void LevelReader_reads_keywords_in_metres_and_tile_rows_bottom_up()
        {
            _game.Do(() =>
            {
                // Planted before reading; afterwards the keys are only cat and bee in file order,
                // which shows that the reader replaces the monster definitions.
                Common.MonsterDefs["old"] = new MonsterDef();
                var reader = Read(Layout);
                Assert.Equal(2f, reader.TileWidth);
                Assert.Equal(0.5f, reader.TileHeight);
                Assert.Equal(1f, reader.VerticalSpacing);
                Assert.Equal(new Vector2(15, 6), reader.SpawnerPos[1]);
                Assert.Equal(new Vector2(2.2f, 1.5f), reader.ExitPortalPos[0]);
                Assert.Equal(new Vector2(6.5f, 1.6f), reader.PlayerStartPos[2]);
                Assert.Equal("Sounds\\teddy_music", reader.Music);
                Assert.Equal("Test", reader.LevelName);
                Assert.False(reader.ExitPortalAnimated);
                Assert.Equal(new[] { "cat", "bee" }, Common.MonsterDefs.Keys);
                Assert.Equal(30, Common.MonsterDefs["bee"].power);

                // The last text row is row 0: '....' has no platform, '..00' is row 1, and '0..x'
                // is row 2, where only '0' marks a platform. The comment line is not counted, so
                // Height is 3.
                Assert.Equal(4, reader.Width);
                Assert.Equal(3, reader.Height);
                Assert.False(Enumerable.Range(0, 4).Any(x => reader.Tile(x, 0).bPlatform));
                Assert.Equal(new[] { false, false, true, true }, Enumerable.Range(0, 4).Select(x => reader.Tile(x, 1).bPlatform));
                Assert.Equal(new[] { true, false, false, false }, Enumerable.Range(0, 4).Select(x => reader.Tile(x, 2).bPlatform));
            });
        }

        [Fact]
        public void LevelReader_takes_the_section_for_the_player_count_and_static_physics_objects()
        {
            _game.Do(() =>
            {
                // One player takes the single-player lines and two players take the multi-player
                // lines; spawn_time goes to Common.MonsterSpawnTime, and exit_portal_animated
                // after end_level_sections applies to both counts.
                const string sections = "begin_level_sections\nbegin_single_player_section\nspawn_time 9\nlevel_name Solo\n" +
                    "begin_multi_player_section\nspawn_time 3\nlevel_name Crowd\nend_level_sections\nexit_portal_animated\n";
                Players(1);
                var solo = Read(sections);
                Assert.Equal("Solo", solo.LevelName);
                Assert.Equal(9f, Common.MonsterSpawnTime);
                Assert.True(solo.ExitPortalAnimated);
                Players(2);
                Assert.Equal("Crowd", Read(sections).LevelName);
                Assert.Equal(3f, Common.MonsterSpawnTime);

                // The third and fourth numbers become the position, the fifth becomes the
                // collision category, and the body is static.
                var reader = Read("physics_object 2 0.5 9 3 8\n");
                var box = reader._physicsObjects.Single();
                Assert.Equal(new Vector2(9, 3), box.Position);
                Assert.Equal(FarseerPhysics.Dynamics.BodyType.Static, box.Body.BodyType);
                Assert.Equal((FarseerPhysics.Dynamics.Category)8, box.Body.CollidesWith);
            });
        }
    }
}
