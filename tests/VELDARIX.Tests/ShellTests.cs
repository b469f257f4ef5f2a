/*
 * Walks the shell menus from the splash and title screens through character select, level select
 * and the battle report, using pad presses and timed runs. Most tests first reset the shared
 * Common tables that map pads to players and players to characters, because earlier tests leave
 * them filled. Level select is judged by the colours of sampled pixels, and trial mode is switched
 * off only inside a try/finally, since another test relies on it being on. The battle-report test
 * writes an XML save file into the fixture's save folder, plays a short round, then reads the file
 * back to check the high-score table.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Xunit;
using static VELDARIX.Tests.GameFixture;

namespace VELDARIX.Tests
{
    [Collection("game")]
    public class ShellTests
    {
        readonly GameFixture _game;
        public ShellTests(GameFixture game) { _game = game; }

        [Fact]
        public void Start_opens_a_1280x720_window_on_the_splash_then_the_title_with_shell_music()
        {
            _game.Do(() =>
            {
                // The viewport must be 1280 by 720; the splash then stays up at 2.9 s and gives
                // way to the title by 3.1 s, starting the shell music.
                Assert.Equal(new Point(1280, 720), new Point(Globals.Graphics.GraphicsDevice.Viewport.Width, Globals.Graphics.GraphicsDevice.Viewport.Height));
                Shell("splash");
                Assert.Equal("splash", Screen);
                Run(2.9f);
                Assert.Equal("splash", Screen);
                Run(0.2f);
                Assert.Equal("title", Screen);
                Assert.Equal("shell_music", MediaPlayer.Queue.ActiveSong.Name);

                Shell("splash");
                // B skips the rest of the splash and goes straight to the title.
                Press(ButtonEventID.btn_B);
                Assert.Equal("title", Screen);
            });
        }

        [Fact]
        public void Title_Start_chooses_the_save_device_and_opens_character_select()
        {
            _game.Do(() =>
            {
                Shell("title");
                // A on the title does nothing; only Start advances, and the pad that pressed it
                // (pad 2 here) becomes player 1, entry 0.
                Press(ButtonEventID.btn_A);
                Run(0.1f);
                Assert.Equal("title", Screen);
                Press(ButtonEventID.btn_Start, 2);
                Assert.Equal(0, Common.PhysToPlayer[2]);
                // One more frame lets the save-device choice finish before character select opens.
                Run(1 / 60f);
                Assert.True(Globals.Save.HasStorageDevice);
                Assert.Equal("characterselect", Screen);
            });
        }

        /// <summary>
        /// Gives the text form of the focused character-select screen's private state, such as
        /// "Selecting" or "Ready".
        /// </summary>
        static string SelectState { get { return Field<object>(Globals.ScreenManager.FocusScreen, "_curState").ToString(); } }

        [Fact]
        public void Character_select_joins_moves_picks_unpicks_and_readies()
        {
            _game.Do(() =>
            {
                // Only pad 0 is player 1, no matter what mapping earlier tests left behind.
                Common.PhysToPlayer.Clear();
                Common.PhysToPlayer[0] = 0;
                Shell("characterselect");

                Press(ButtonEventID.btn_Right, 0);          // player 1 over Puddles
                Press(ButtonEventID.btn_A, 3);              // pad 3 joins as player 2
                Assert.Equal(1, Common.PhysToPlayer[3]);
                Press(ButtonEventID.btn_A, 0);              // player 1 picks Puddles
                Press(ButtonEventID.btn_Right, 3);          // player 2 over Puddles, already taken
                Press(ButtonEventID.btn_A, 3);
                Assert.Equal("Selecting", SelectState);
                Press(ButtonEventID.btn_B, 0);              // player 1 unpicks
                Press(ButtonEventID.btn_A, 3);              // now player 2 may take Puddles
                Press(ButtonEventID.btn_Left, 0);
                Press(ButtonEventID.btn_A, 0);              // player 1 takes Razzle
                Assert.Equal("Ready", SelectState);
                Assert.Equal(Common.PlayerTypes.Razzle, Common.PlayerToCharacter[0]);
                Assert.Equal(Common.PlayerTypes.Puddles, Common.PlayerToCharacter[1]);

                Press(ButtonEventID.btn_B, 0);              // back to picking
                Assert.Equal("Selecting", SelectState);
                Press(ButtonEventID.btn_B, 3);              // player 2 is free again and leaves
                Assert.False(Common.PhysToPlayer.ContainsKey(3));
                Press(ButtonEventID.btn_A, 0);
                Assert.Equal("Ready", SelectState);
                Press(ButtonEventID.btn_A, 0);
                Assert.Equal("levelselect", Screen);

                // A fresh character select in which player 1 has not picked anyone, so B leaves
                // the screen.
                Shell("characterselect");
                Press(ButtonEventID.btn_B, 0);              // player 1 backs out to the title
                Assert.Equal("title", Screen);
            });
        }

        [Fact]
        public void Character_select_unpicks_the_right_pointer_forgets_players_who_left_and_ignores_a_pad_with_no_free_slot()
        {
            _game.Do(() =>
            {
                Common.PhysToPlayer.Clear();
                Common.PhysToPlayer[0] = 0;
                Shell("characterselect");
                // The pointers list is indexed by player number, so pointers[1] belongs to player
                // 2 and pointers[2] to player 3.
                var pointers = Field<System.Collections.IList>(Globals.ScreenManager.FocusScreen, "_pointers");

                Press(ButtonEventID.btn_A, 1);              // pad 1 joins as player 2
                Press(ButtonEventID.btn_A, 2);              // pad 2 joins as player 3
                Press(ButtonEventID.btn_Right, 1);
                Press(ButtonEventID.btn_B, 1);              // player 2 leaves over Puddles
                Press(ButtonEventID.btn_Right, 2);
                Press(ButtonEventID.btn_A, 2);              // player 3 picks Puddles
                Press(ButtonEventID.btn_A, 0);              // player 1 picks Razzle
                Assert.Equal("Ready", SelectState);
                Press(ButtonEventID.btn_B, 0);              // back to picking unpicks player 3, not the pointer player 2 left
                Assert.False(Field<bool>(pointers[1], "_enabled"));
                Assert.True(Field<bool>(pointers[2], "_enabled"));
                Assert.False(Field<bool>(pointers[2], "<IsSelected>k__BackingField"));

                Press(ButtonEventID.btn_B, 2);              // player 3 leaves too
                Press(ButtonEventID.btn_A, 0);
                Assert.Equal("Ready", SelectState);
                // Once players 2 and 3 have left, only player 1's pick remains in
                // PlayerToCharacter.
                Assert.Equal(new[] { 0 }, Common.PlayerToCharacter.Keys);

                Common.PhysToPlayer.Clear();                // no pad is player 1: pads 0 to 2 take players 2 to 4
                Shell("characterselect");
                for (int pad = 0; pad < 4; pad++)
                    Press(ButtonEventID.btn_A, pad);
                // Pads 0 to 2 fill players 2 to 4, so pad 3 finds no free slot and is stored with
                // -1 instead of a player number.
                Assert.Equal(-1, Common.PhysToPlayer[3]);
            });
        }

        /// <summary>
        /// Each channel must be within 11 of the target; for example, (80, 100, 170) is near (70,
        /// 110, 170) because every difference is at most 10.
        /// </summary>
        static bool Near(Color c, int r, int g, int b) { return System.Math.Abs(c.R - r) < 12 && System.Math.Abs(c.G - g) < 12 && System.Math.Abs(c.B - b) < 12; }

        [Fact]
        public void Level_select_in_trial_blocks_all_but_razzle_and_starts_razzle()
        {
            _game.Do(() =>
            {
                // The fixture starts in trial mode; the paid test turns it off only for its own
                // duration.
                Assert.True(Guide.IsTrialMode);
                Common.PhysToPlayer.Clear();
                Common.PhysToPlayer[0] = 0;
                Common.PlayerToCharacter[0] = Common.PlayerTypes.Teddy;
                Shell("levelselect");
                Run(1 / 60f);
                var pixels = DrawFrame();
                Assert.False(Near(Pixel(pixels, 1200, 700), 70, 110, 170));   // teddy behind its blocker
                Assert.True(Near(Pixel(pixels, 20, 20), 70, 110, 170));       // razzle open

                Press(ButtonEventID.btn_Right);                               // lucky
                Press(ButtonEventID.btn_A);
                // The red colour at the centre marks the popup that blocks a level in trial mode;
                // A and D-pad moves leave it open, and only B closes it.
                Assert.True(Near(Pixel(DrawFrame(), 640, 420), 180, 40, 40)); // the "need live" popup
                Press(ButtonEventID.btn_A);
                Press(ButtonEventID.btn_Left);
                Assert.True(Near(Pixel(DrawFrame(), 640, 420), 180, 40, 40)); // only B closes it
                Press(ButtonEventID.btn_B);
                Assert.False(Near(Pixel(DrawFrame(), 640, 420), 180, 40, 40));
                Assert.Equal("levelselect", Screen);

                Press(ButtonEventID.btn_Left);                                // razzle
                Press(ButtonEventID.btn_A);
                Assert.True(Near(Pixel(DrawFrame(), 640, 360), 40, 40, 180)); // loading popup
                // After the loading popup opens, the shell is still active at 0.4 s, and by 0.6 s
                // the game context runs the razzle level.
                Run(0.4f);
                Assert.IsType<ShellContext>(Globals.App.GetContext());
                Run(0.2f);
                Assert.IsType<GameContext>(Globals.App.GetContext());
                Assert.Equal("razzle", Common.CurLevel);

                Shell("levelselect");
                Press(ButtonEventID.btn_B);
                Assert.Equal("characterselect", Screen);
            });
        }

        [Fact]
        public void Level_select_when_paid_starts_any_level()
        {
            _game.Do(() =>
            {
                // Restored in the finally block, so the trial-mode assert and blocker checks in
                // the other test still hold whatever order the tests run in.
                Guide.IsTrialMode = false;
                try
                {
                    Common.PhysToPlayer.Clear();
                    Common.PhysToPlayer[0] = 0;
                    Common.PlayerToCharacter[0] = Common.PlayerTypes.Lucky;
                    Shell("levelselect");
                    Run(1 / 60f);
                    Assert.True(Near(Pixel(DrawFrame(), 1200, 700), 70, 110, 170));
                    // Down moves from razzle to the puddles entry, which trial mode would
                    // otherwise block.
                    Press(ButtonEventID.btn_Down);                            // puddles
                    Press(ButtonEventID.btn_A);
                    Run(0.6f);
                    Assert.IsType<GameContext>(Globals.App.GetContext());
                    Assert.Equal("puddles", Common.CurLevel);
                }
                finally { Guide.IsTrialMode = true; }
            });
        }

        /// <summary>
        /// Writes the three scores as XML into the container folder and file that the save system
        /// reads, creating the folder if it is missing.
        /// </summary>
        static void WriteScores(GameFixture game, float first, float second, float third)
        {
            var folder = Path.Combine(game.SaveFolder, "Game1StorageContainer");
            Directory.CreateDirectory(folder);
            using (var file = File.Create(Path.Combine(folder, "savegame.sav")))
                new XmlSerializer(typeof(SaveGameData)).Serialize(file, new SaveGameData { first_highscore = first, second_highscore = second, third_highscore = third });
        }

        /// <summary>
        /// Reads the same file back after the battle report has saved into it.
        /// </summary>
        static SaveGameData ReadScores(GameFixture game)
        {
            using (var file = File.OpenRead(Path.Combine(game.SaveFolder, "Game1StorageContainer", "savegame.sav")))
                return (SaveGameData)new XmlSerializer(typeof(SaveGameData)).Deserialize(file);
        }

        [Fact]
        public void Battle_report_shows_the_winner_and_keeps_the_top_three_survival_times()
        {
            _game.Do(() =>
            {
                bool chosen = false;
                // Update drives the save-device choice; the callback must have run before the
                // scores file is written.
                Globals.Save.ChooseSaveDevice(0, () => chosen = true);
                Globals.Save.Update();
                Assert.True(chosen);
                WriteScores(_game, 300, 2, 1);

                var level = StartLevel("razzle", Common.PlayerTypes.Teddy);
                // After this run and the kill, the report shows a survival time of 00:05 and the
                // rank "Trainee".
                Play(1.8f + 5.5f);
                level.PlayerList[0].HP = 10;
                level.PlayerList[0].TakeDamage(100);
                Play(2.1f);
                Assert.Equal("battlereport", Screen);
                Play(0.2f);

                var report = Globals.ScreenManager.FocusScreen;
                Assert.Equal("Trainee", Field<HudText>(report, "_rank").Text);
                Assert.Equal("00:05", Field<HudText>(report, "_survivalTime").Text);
                // The new 5 s entry goes between 300 and 2, the old third place of 1 drops out,
                // and 300 s is shown as 05:00.
                Assert.Equal(new[] { "05:00", "00:05", "00:02" }, Field<System.Collections.Generic.List<HudText>>(report, "_highScores").Select(t => t.Text));
                var winners = Field<System.Collections.Generic.List<ScreenTexture>>(report, "_winnerTex");
                // Only the fourth winner texture is shown for the single Teddy player.
                Assert.Equal(new[] { false, false, false, true }, winners.Select(t => t.IsVisible));
                var saved = ReadScores(_game);
                Assert.Equal(new[] { 300f, 5f, 2f }, new[] { saved.first_highscore, saved.second_highscore, saved.third_highscore });

                // Three Downs then A choose the entry that leads back to level select.
                Press(ButtonEventID.btn_Down);
                Press(ButtonEventID.btn_Down);
                Press(ButtonEventID.btn_Down);
                Press(ButtonEventID.btn_A);
                Assert.Equal("levelselect", Screen);

                Shell("BattleReport");
                // A on a freshly opened report takes its default entry and starts a game.
                Press(ButtonEventID.btn_A);
                Assert.IsType<GameContext>(Globals.App.GetContext());
            });
        }
    }
}
