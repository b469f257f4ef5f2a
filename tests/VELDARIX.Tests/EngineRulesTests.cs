/*
 * Exercises the engine rules the game relies on: the rank and drain tables, values that differ by
 * player count, one-shot timers, keyed interpolation, sprite-sheet frame timing, the order of
 * context and screen switches, and Save's frame-by-frame storage work. Tests that need loaded
 * content or the storage device run on the fixture's game thread through Do; the others call the
 * types directly. Time is fed in through Seconds, and results are checked against hand-worked
 * numbers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Engine;
using Microsoft.Xna.Framework;
using SpriteSheetRuntime;
using Xunit;
using static VELDARIX.Tests.GameFixture;

namespace VELDARIX.Tests
{
    /// <summary>The rules the jobs rest on: ranks, drain, split difficulty, timers, animations, contexts, saving.</summary>
    [Collection("game")]
    public class EngineRulesTests
    {
        readonly GameFixture _game;
        public EngineRulesTests(GameFixture game) { _game = game; }

        /// <summary>
        /// Only elapsed time is set and total time stays zero, so each Update advances the object
        /// under test by exactly s seconds.
        /// </summary>
        static GameTime Seconds(float s) { return new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(s)); }

        [Fact]
        public void Ranks_follow_survival_time_and_drain_rises_with_them()
        {
            Assert.Equal("Trainee", Common.GetRank(0).rank);
            Assert.Equal("Trainee", Common.GetRank(59.9f).rank);
            Assert.Equal("Rookie", Common.GetRank(60).rank);
            Assert.Equal("Wizard", Common.GetRank(360).rank);
            Assert.Equal("Legend", Common.GetRank(10000).rank);

            Players(1);
            int increment = Common.DrainIncrement.Value;
            // Drain starts at one DrainIncrement and adds one more for each rank reached past
            // Trainee (59.9 s is still Trainee, 60 s is Rookie). At 480 s nine ranks are reached,
            // giving ten increments, and nothing more is added after that, so 5000 s drains the
            // same.
            Assert.Equal(increment, Common.GetDrainDamage(30));
            Assert.True(Common.GetDrainDamage(60) > Common.GetDrainDamage(59));
            Assert.True(Common.GetDrainDamage(200) > Common.GetDrainDamage(100));
            Assert.Equal(increment + 2 * increment, Common.GetDrainDamage(100));   // Rookie and Apprentice reached
            Assert.Equal(increment + 9 * increment, Common.GetDrainDamage(480));
            Assert.Equal(Common.GetDrainDamage(480), Common.GetDrainDamage(5000));
        }

        [Fact]
        public void SplitDifficulty_reads_the_single_value_for_one_player_and_the_split_value_otherwise()
        {
            // The constructor's value is used for more than one player; SetValue with true sets
            // the single-player value, and with false it sets the split value.
            var value = new SplitDifficulty<int>(7);
            value.SetValue(1, true);
            Players(1);
            Assert.Equal(1, value.Value);
            Players(3);
            Assert.Equal(7, value.Value);
            value.SetValue(2, false);
            Assert.Equal(2, value.Value);
        }

        [Fact]
        public void ActionTimer_runs_for_its_time_and_calls_back_once_at_each_end()
        {
            int started = 0, finished = 0;
            var timer = new ActionTimer(0.5f, () => started++, () => finished++);
            // Before Start, Update does nothing and returns false; Start calls the start callback
            // at once, and Update then returns true while time remains.
            Assert.False(timer.Update(Seconds(1)));
            timer.Start();
            Assert.Equal(1, started);
            Assert.True(timer.IsActive);
            Assert.True(timer.Update(Seconds(0.3f)));
            Assert.Equal(0, finished);
            // 0.3 + 0.3 = 0.6 passes the 0.5 length, so this Update ends the timer, returns false
            // and calls the finish callback; later Updates do not call it again.
            Assert.False(timer.Update(Seconds(0.3f)));
            Assert.Equal(1, finished);
            Assert.False(timer.Update(Seconds(0.3f)));
            Assert.Equal(1, finished);

            var instant = new ActionTimer(0, () => started++, null);
            instant.Start();
            Assert.Equal(2, started);
            Assert.False(instant.IsActive);
        }

        [Fact]
        public void Animations_interpolate_between_keys_and_end_or_loop()
        {
            var keys = new List<PointKey> { new PointKey(0, 0, 0, 0), new PointKey(2, 0, 1, 0), new PointKey(2, 4, 1, 0) };
            var once = new OffsetLERPAnimation(keys, new Vector2(10, 0));
            once.Start();
            // Half a second in, the position is halfway between the first two keys, added to the
            // (10, 0) base offset: (11, 0).
            once.Update(Seconds(0.5f));
            Assert.Equal(new Vector2(11, 0), once.Position);
            // The 0.6 s step crosses into the second segment at 1.1 s and the extra time carries
            // over; at 1.5 s the point is halfway along the second segment, (12, 2).
            once.Update(Seconds(0.6f));
            once.Update(Seconds(0.4f));
            Assert.Equal(12, once.Position.X, 3);
            Assert.Equal(2, once.Position.Y, 3);
            // At 2.1 s the non-looping animation is past its end, so it stops and its position
            // returns to the base offset.
            once.Update(Seconds(0.6f));
            Assert.False(once.IsPlaying);
            Assert.Equal(new Vector2(10, 0), once.Position);

            var loop = new FloatLERPAnimation(new List<FloatKey> { new FloatKey(0, 1), new FloatKey(1, 1) }, true);
            loop.Start();
            loop.Update(Seconds(0.25f));
            Assert.Equal(0.25f, loop.Value, 3);
            loop.Update(Seconds(0.8f));
            Assert.True(loop.IsPlaying);

            // The colour animation times each segment by the key it leaves.
            var colour = new ColorLERPAnimation(new List<ColorKey> { new ColorKey(Color.Black, 2), new ColorKey(Color.White, 0) }, false);
            colour.Start();
            colour.Update(Seconds(1));
            // One second into the two-second black-to-white segment, red is about halfway, near
            // 127.
            Assert.InRange(colour.Color.R, 126, 129);

            // The angle lerp takes the short way across ±π, so halfway between π−0.1 and −π+0.1 is
            // π, not 0.
            Assert.Equal(MathHelper.Pi, OffsetLERPAnimation.LerpAngle(MathHelper.Pi - 0.1f, -MathHelper.Pi + 0.1f, 0.5f), 3);
        }

        [Fact]
        public void SpriteTexture_spends_the_sheet_time_evenly_on_its_frames()
        {
            _game.Do(() =>
            {
                var sheet = Globals.Content.Load<SpriteSheet>("Animations\\razzle_run\\razzle_run");
                var first = sheet.SourceRectangle(sheet.GetIndex("razzle_run_0001"));
                var second = sheet.SourceRectangle(sheet.GetIndex("razzle_run_0002"));
                var tex = new SpriteTexture(sheet, "razzle_run");
                Assert.Equal(sheet.time / sheet.NumFrames, tex.SecondsPerFrame, 4);
                Assert.Equal(first, tex.GetSourceRect());
                // After 1.5 frame lengths the second frame shows; one more frame length (2.5 in
                // all) wraps back to the first.
                tex.Update(Seconds(tex.SecondsPerFrame * 1.5f));
                Assert.Equal(second, tex.GetSourceRect());
                tex.Update(Seconds(tex.SecondsPerFrame));
                Assert.Equal(first, tex.GetSourceRect());

                // With looping off, the texture stops on the second frame instead of wrapping;
                // after Reset and Stop, Updates no longer advance it.
                tex.IsLooping = false;
                tex.Update(Seconds(tex.SecondsPerFrame * 5));
                Assert.Equal(second, tex.GetSourceRect());
                tex.Reset();
                tex.Stop();
                tex.Update(Seconds(tex.SecondsPerFrame * 3));
                Assert.Equal(first, tex.GetSourceRect());
            });
        }

        class RecordingContext : AbstractContext
        {
            /// <summary>
            /// The contexts and screens below share this one log, so a single list shows the order
            /// of every enter and leave; each part of the test clears it first.
            /// </summary>
            public static List<string> Log = new List<string>();
            readonly string _name;
            public RecordingContext(string name) { _name = name; }
            public void EnterContext() { Log.Add("enter " + _name); }
            public void LeaveContext() { Log.Add("leave " + _name); }
            public void Update(GameTime time) { }
            public void Draw(GameTime time) { }
        }

        class TestApp : GameApp
        {
            public override void Draw(GameTime gameTime) { }
            public override void Update(GameTime gameTime) { }
        }

        class RecordingScreen : GuiScreen
        {
            public RecordingScreen(string name) { Name = name; }
            /// <summary>
            /// Calls the base first so the screen's own enter and exit handling, including
            /// IsVisible, runs before the entry is logged.
            /// </summary>
            public override void OnEnter() { base.OnEnter(); RecordingContext.Log.Add("show " + Name); }
            public override void OnExit() { base.OnExit(); RecordingContext.Log.Add("hide " + Name); }
        }

        [Fact]
        public void GameApp_and_ScreenManager_leave_the_old_before_entering_the_new()
        {
            RecordingContext.Log.Clear();
            var app = new TestApp();
            app.AddContext("a", new RecordingContext("a"));
            app.AddContext("b", new RecordingContext("b"));
            app.SetContext("a");
            app.SetContext("b");
            app.SetContext("b");
            // Setting b again still leaves and re-enters it. The sixth entry, leave b, comes from
            // this failing call: the current context is left before the new name is looked up.
            Assert.Throws<KeyNotFoundException>(() => app.SetContext("c"));
            Assert.Equal(new[] { "enter a", "leave a", "enter b", "leave b", "enter b", "leave b" }, RecordingContext.Log);

            RecordingContext.Log.Clear();
            var screens = new ScreenManager();
            screens.AddScreen(new RecordingScreen("title"));
            screens.AddScreen(new RecordingScreen("pause"));
            // Screen names match regardless of case; showing one screen hides the previously
            // focused one, and an empty name clears focus and hides the last screen shown.
            screens.SetScreen("Title");
            Assert.Equal("title", screens.FocusScreen.Name);
            screens.SetScreen("PAUSE");
            Assert.True(screens.GetScreen("pause").IsVisible);
            Assert.False(screens.GetScreen("title").IsVisible);
            screens.SetScreen("");
            Assert.Null(screens.FocusScreen);
            Assert.Equal(new[] { "show title", "hide title", "show pause", "hide pause" }, RecordingContext.Log);
        }

        [Fact]
        public void Save_writes_and_reads_through_the_storage_device_one_operation_at_a_time()
        {
            _game.Do(() =>
            {
                var save = new Save();
                save.StartSave(new SaveGameData { first_highscore = 9 }, typeof(SaveGameData));
                save.Update();
                Assert.False(save.HasStorageDevice);

                bool chosen = false;
                // The device choice completes on the next Update, which runs the callback; the
                // earlier Update with no device chosen did not pick one.
                save.ChooseSaveDevice(0, () => chosen = true);
                save.Update();
                Assert.True(chosen);
                Assert.True(save.HasStorageDevice);

                // The fixture sets XDG_DATA_HOME to SaveFolder, which the container's local-data
                // path follows. The file is removed so the read starts with none.
                string file = Path.Combine(_game.SaveFolder, "Game1StorageContainer", "savegame.sav");
                if (File.Exists(file)) File.Delete(file);
                object read = "not called";
                save.StartRead(obj => read = obj, typeof(SaveGameData));
                for (int i = 0; i < 3; i++) save.Update();
                // Reading a missing file finishes within three Updates and hands null to the
                // callback.
                Assert.Null(read);

                save.StartSave(new SaveGameData { first_highscore = 42, second_highscore = 7 }, typeof(SaveGameData));
                save.StartSave(new SaveGameData { first_highscore = 1 }, typeof(SaveGameData));
                // The file ends up holding 42 and 7, so the second StartSave, made while the first
                // was still pending, has no effect.
                for (int i = 0; i < 3; i++) save.Update();
                Assert.True(File.Exists(file));

                save.StartRead(obj => read = obj, typeof(SaveGameData));
                for (int i = 0; i < 3; i++) save.Update();
                var data = (SaveGameData)read;
                Assert.Equal(42, data.first_highscore);
                Assert.Equal(7, data.second_highscore);

                // A save that cannot be serialized leaves the previous file as it was.
                save.StartSave(new Dictionary<string, int>(), typeof(Dictionary<string, int>));
                save.Update();
                save.Update();
                // The third Update is where the failure reaches the caller; the read that follows
                // still completes, so the failed save does not block later operations.
                Assert.ThrowsAny<Exception>(() => save.Update());
                read = null;
                save.StartRead(obj => read = obj, typeof(SaveGameData));
                for (int i = 0; i < 3; i++) save.Update();
                Assert.Equal(42, ((SaveGameData)read).first_highscore);
            });
        }
    }
}
