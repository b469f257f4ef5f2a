using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Engine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VELDARIX.Tests
{
    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }

    /// <summary>
    /// One real VELDARIX.Game for the whole run, started as Program.Main does but one frame at a
    /// time. All of its work runs on the thread that owns its window and GL context.
    /// </summary>
    public class GameFixture : IDisposable
    {
        public static readonly GameTime Frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));

        readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
        readonly Thread _thread;
        public Game Game { get; private set; }
        public string SaveFolder { get; private set; }

        public GameFixture()
        {
            // The storage replacement keeps its containers under the user's local data folder.
            SaveFolder = Path.Combine(Path.GetTempPath(), "veldarix-tests-" + Environment.ProcessId);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", SaveFolder);
            _thread = new Thread(() => { foreach (var action in _work.GetConsumingEnumerable()) action(); });
            _thread.Start();
            Do(() => { Game = new Game(); Game.RunOneFrame(); });
        }

        public void Do(Action action)
        {
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                _work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            error?.Throw();
        }

        public T Do<T>(Func<T> func)
        {
            T result = default(T);
            Do(() => { result = func(); });
            return result;
        }

        public void Dispose()
        {
            Do(() => Game.Dispose());
            _work.CompleteAdding();
            _thread.Join();
            try { Directory.Delete(SaveFolder, true); } catch (IOException) { }
        }

        // ---- helpers that run on the game thread ----

        /// <summary>Runs the app as the game loop does, input included, for the given time.</summary>
        public static void Run(float seconds)
        {
            for (int i = 0; i < (int)Math.Round(seconds * 60); i++)
                Globals.App.Update(Frame);
        }

        /// <summary>Runs the current context without polling the keyboard, so a test's own input stays.</summary>
        public static void Play(float seconds)
        {
            for (int i = 0; i < (int)Math.Round(seconds * 60); i++)
            {
                Globals.App.GetContext().Update(Frame);
                Globals.Save.Update();
            }
        }

        /// <summary>A press on the focused screen, then one frame, as the game loop delivers it.</summary>
        public static void Press(ButtonEventID btn, int idx = 0)
        {
            Globals.ScreenManager.FocusScreen.onPressed(idx, btn);
            Run(1 / 60f);
        }

        /// <summary>Picks characters for that many players, which is what the player count reads.</summary>
        public static void Players(int count)
        {
            Common.PlayerToCharacter.Clear();
            for (int i = 0; i < count; i++)
                Common.PlayerToCharacter[i] = (Common.PlayerTypes)i;
        }

        public static string Screen { get { return Globals.ScreenManager.FocusScreen?.Name; } }

        /// <summary>Opens the shell on the given screen, as the game does after a level.</summary>
        public static void Shell(string first_screen)
        {
            Common.FirstShellScreen = first_screen;
            Globals.App.SetContext("shell");
        }

        /// <summary>
        /// Joins pads 0.. as players 0.. with the given characters, as the shell leaves them, and
        /// starts the level.
        /// </summary>
        public static Level StartLevel(string level, params Common.PlayerTypes[] characters)
        {
            Common.PhysToPlayer.Clear();
            Common.PlayerToCharacter.Clear();
            for (int i = 0; i < characters.Length; i++)
            {
                Common.PhysToPlayer[i] = i;
                Common.PlayerToCharacter[i] = characters[i];
            }
            Common.CurLevel = level;
            Globals.App.SetContext("game");
            return Context.CurrentLevel;
        }

        public static GameContext Context { get { return (GameContext)Globals.App.GetContext(); } }

        /// <summary>Draws one frame of the app and reads it back.</summary>
        public static Color[] DrawFrame()
        {
            Globals.App.Draw(Frame);
            var device = Globals.Graphics.GraphicsDevice;
            var pixels = new Color[device.PresentationParameters.BackBufferWidth * device.PresentationParameters.BackBufferHeight];
            device.GetBackBufferData(pixels);
            return pixels;
        }

        public static Color Pixel(Color[] pixels, int x, int y)
        {
            return pixels[y * Globals.Graphics.GraphicsDevice.PresentationParameters.BackBufferWidth + x];
        }

        public static Vector2 ToPixels(Vector2 world)
        {
            return Utility.WorldToPixelUnits(world, Globals.Graphics.GraphicsDevice.Viewport);
        }

        public static T Field<T>(object obj, string name)
        {
            for (var type = obj.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                    return (T)field.GetValue(obj);
            }
            throw new MissingFieldException(obj.GetType().Name, name);
        }
    }
}
