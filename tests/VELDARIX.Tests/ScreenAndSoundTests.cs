/*
 * Checks what the player sees and hears: pixels read back from rendered frames and the songs the
 * media player queues. The debug-view test writes held-button state straight into the input
 * manager, because a press event on its own does not mark a button as held; its finally block
 * restores both the debug flag and the buttons for the tests that follow. The bloom test compares
 * a plain background pixel with pixels at growing distances from the player. The sound test
 * captures console output and requires it to stay empty while every sound and song plays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Xunit;
using static VELDARIX.Tests.GameFixture;

namespace VELDARIX.Tests
{
    /// <summary>What reaches the screen and the speakers: debug view, bloom, sounds and songs.</summary>
    [Collection("game")]
    public class ScreenAndSoundTests
    {
        readonly GameFixture _game;
        public ScreenAndSoundTests(GameFixture game) { _game = game; }

        static readonly Color Background = new Color(40, 60, 140);   // Placeholders/bg_razzle.png

        /// <summary>
        /// Sets one button's held flag in one pad's private input state; the debug component checks
        /// these flags to see whether another button is being held.
        /// </summary>
        static void Hold(int pad, ButtonEventID btn, bool down)
        {
            var states = Field<Array>(Globals.Input, "_inputStates");
            Field<Dictionary<ButtonEventID, bool>>(states.GetValue(pad), "_buttonStates")[btn] = down;
        }

        [Fact]
        public void Holding_A_and_Start_on_pad_0_toggles_the_desaturated_physics_debug_view()
        {
            _game.Do(() =>
            {
                StartLevel("razzle", Common.PlayerTypes.Razzle);
                Play(0.1f);
                var debug = Field<List<InputComponent>>(Globals.Input, "_components").OfType<DebugInputComponent>().Single();
                Assert.False(Constants.DebugPhysics);
                try
                {
                    Hold(0, ButtonEventID.btn_A, true);
                    debug.onPressed(0, ButtonEventID.btn_A);
                    // A alone does nothing; only a Start press while both A and Start are marked
                    // held turns the debug view on, and a second Start press turns it off.
                    Assert.False(Constants.DebugPhysics);
                    Hold(0, ButtonEventID.btn_Start, true);
                    debug.onPressed(0, ButtonEventID.btn_Start);
                    Assert.True(Constants.DebugPhysics);

                    var grey = Pixel(DrawFrame(), 640, 100);
                    // A pixel counts as grey when its three channels differ by at most 4.
                    Assert.InRange(Math.Abs(grey.R - grey.B), 0, 4);
                    Assert.InRange(Math.Abs(grey.G - grey.B), 0, 4);
                    // The ground's outline, 1 m up, is drawn over the scene.
                    var pixels = DrawFrame();
                    // Somewhere in rows 645 to 655 of column 640 a pixel differs from the one at
                    // row 640, which shows the outline line is drawn there.
                    Assert.Contains(Enumerable.Range(645, 11), y => Pixel(pixels, 640, y) != Pixel(pixels, 640, 640));

                    debug.onPressed(0, ButtonEventID.btn_Start);
                    Assert.False(Constants.DebugPhysics);
                }
                finally
                {
                    Constants.DebugPhysics = false;
                    Hold(0, ButtonEventID.btn_A, false);
                    Hold(0, ButtonEventID.btn_Start, false);
                }
            });
        }

        [Fact]
        public void The_game_screen_is_drawn_through_the_bloom_pass()
        {
            _game.Do(() =>
            {
                var level = StartLevel("razzle", Common.PlayerTypes.Razzle);
                Play(1.9f);
                DrawFrame();
                Play(0.1f);
                var pixels = DrawFrame();
                var plain = Pixel(pixels, 640, 100);
                // A pixel far from any object must match the background colour within 4 per
                // channel, so the bloom pass leaves plain areas unchanged.
                Assert.InRange(plain.R, Background.R - 4, Background.R + 4);
                Assert.InRange(plain.G, Background.G - 4, Background.G + 4);
                Assert.InRange(plain.B, Background.B - 4, Background.B + 4);

                // The player's bright placeholder glows onto the background beside it.
                var at = ToPixels(level.PlayerList[0].Position);
                // Samples 31 px and 88 px to the right of the player's centre; the nearer pixel
                // must be greener than both the background and the farther one, so the glow fades
                // with distance.
                var beside = Pixel(pixels, (int)at.X + 28 + 3, (int)at.Y);
                Assert.True(beside.G > Background.G + 3, beside.ToString());
                var far = Pixel(pixels, (int)at.X + 28 + 60, (int)at.Y);
                Assert.True(beside.G > far.G);
            });
        }

        [Fact]
        public void Every_sound_and_song_the_game_names_plays_through_the_sound_manager()
        {
            _game.Do(() =>
            {
                var log = new StringWriter();
                var console = Console.Out;
                // Any text written to the console while sounds load or play (a missing asset, for
                // instance) ends up in the log and fails the assert below.
                Console.SetOut(log);
                try
                {
                    foreach (var sound in new[] { "click", "jump", "hover", "death", "player_damage", "lightning_damage", "start" })
                        Globals.Sound.PlaySound(sound, 0.5f);
                    foreach (var song in new[] { "shell_music", "sudden_death", "Sounds\\razzle_music", "Sounds\\lucky_music", "Sounds\\puddles_music", "Sounds\\teddy_music" })
                    {
                        Globals.Sound.PlayMusic(song);
                        // Names given with a "Sounds\" prefix must still report only the last path
                        // segment as the active song's name.
                        Assert.Equal(song.Split('\\').Last(), MediaPlayer.Queue.ActiveSong.Name);
                    }
                }
                finally { Console.SetOut(console); }
                Assert.Equal("", log.ToString());
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
                Assert.True(MediaPlayer.IsRepeating);
            });
        }
    }
}
