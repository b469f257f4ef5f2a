using System.Linq;
using Engine;
using Microsoft.Xna.Framework;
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
                Assert.Equal(new Point(1280, 720), new Point(Globals.Graphics.GraphicsDevice.Viewport.Width, Globals.Graphics.GraphicsDevice.Viewport.Height));
                Shell("splash");
                Assert.Equal("splash", Screen);
                Run(2.9f);
                Assert.Equal("splash", Screen);
                Run(0.2f);
                Assert.Equal("title", Screen);
                Assert.Equal("shell_music", MediaPlayer.Queue.ActiveSong.Name);

                Shell("splash");
                Press(ButtonEventID.btn_B);
                Assert.Equal("title", Screen);
            });
        }
    }
}
