/*
 * Manages named GUI screens, of which at most one is current. SetScreen calls OnExit on the old
 * screen, looks up the new one by lowercased name, gives it input focus and calls OnEnter.
 * ScreenManager.Update passes through only to the current screen, and Draw does so only while that
 * screen is visible. Button presses and releases reach screens through a private input component,
 * which Init registers with Globals.Input and Shutdown removes; it forwards only to the focused
 * screen. GuiScreen names each screen after its lowercased type and draws its ScreenTexture
 * sprites, each of which loads its texture through Globals.Content when constructed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{
    /// <summary>
    /// GuiScreen manager 
    /// </summary>
    public class ScreenManager
    {
        private List<GuiScreen> _screens = new List<GuiScreen>();
        private GuiScreen _curScreen;
        private ScreenInputComponent _input = new ScreenInputComponent();
		/// <summary>
		/// Focus is stored on the input component, so setting it redirects button events without
		/// changing which screen is updated or drawn.
		/// </summary>
		public GuiScreen FocusScreen 
        {
            get { return _input.Focused; }
            set { _input.Focused = value; }
        }

        public void Init()
        {
            Globals.Input.registerComponent(_input);
        }

        public void Shutdown()
        {
            Globals.Input.unregisterComponent(_input);
            _screens.Clear();
            _curScreen = null;
            FocusScreen = null;
        }

        public void Draw(SpriteBatch batch)
        {
            if (null != _curScreen && _curScreen.IsVisible)
            {
                _curScreen.Draw(batch);
            }
        }

        public void Update(GameTime time)
        {
            if (null != _curScreen)
            {
                _curScreen.Update(time);
            }
        }

        public void SetScreen(string name)
        {
            if (null != _curScreen) { _curScreen.OnExit(); }
            // GuiScreen's constructor lowercases default names, so SetScreen("MainMenu") finds a
            // class named MainMenu. An unknown name leaves no current screen and null focus, and a
            // null name throws at ToLower.
            _curScreen = GetScreen(name.ToLower());
            _input.Focused = _curScreen;
            if (null != _curScreen) { _curScreen.OnEnter(); }
        }

        public void AddScreen(GuiScreen screen)
        {
            // Nothing checks for duplicates, and the screen stays hidden until SetScreen makes it
            // current.
            _screens.Add(screen);
        }

        public GuiScreen GetScreen(string name)
        {
            // This compares Name exactly without lowercasing the argument, unlike SetScreen.
            return X360Extensions.Find(_screens, x => x.Name == name);
        }

        /// <summary>
        /// Private, forwards button messages to the focused GuiScreen
        /// </summary>
        private class ScreenInputComponent : InputComponent
        {
            public GuiScreen Focused { get; set; }

            public override void onPressed(int idx, ButtonEventID btn)
            {
                if (null != Focused)
                {
                    Focused.onPressed(idx, btn);
                }
            }

            public override void onReleased(int idx, ButtonEventID btn)
            {
                if (null != Focused)
                {
                    Focused.onReleased(idx, btn);
                }
            }
        }
    }

    /// <summary>
    /// Simple texture that can be drawn to the screen
    /// </summary>
    public class ScreenTexture
    {
        private Texture2D _tex;
        public Vector2 Position { get; set; }
        public Vector2 Origin { get; set; }
        public Color Color { get; set; }
        public float Alpha { get; set; }
        public float Width { get { return _tex.Width; } }
        public float Height { get { return _tex.Height; } }
        public bool IsVisible { get; set; }
        /// <summary>
        /// Putting the origin at the texture's centre makes Position the sprite's centre, e.g. a
        /// 200x100 texture gets origin (100, 50).
        /// </summary>
        public void SetCentered()
        {
            Origin = new Vector2(_tex.Width / 2f, _tex.Height / 2f);
        }
        public ScreenTexture(string tex_in, Vector2 pos)
        {
            _tex = Globals.Content.Load<Texture2D>(tex_in);
            Position = pos;
            Origin = Vector2.Zero;
            Color = Color.White;
            Alpha = 1;
            IsVisible = true;
        }
        public void Draw(SpriteBatch batcher)
        {
            if (IsVisible)
            {
                // Color * Alpha scales every channel, including alpha, so Alpha 0.5 halves each
                // one. The sprite is drawn unrotated at scale 1.
                batcher.Draw(_tex, Position, null, Color * Alpha, 0, Origin, 1, SpriteEffects.None, 0);
            }
        }
    }

    /// <summary>
    /// Simple base gui screen
    /// </summary>
    public class GuiScreen
    {
        public string Name { get; protected set; }
        public bool IsVisible { get; set; }
        protected List<ScreenTexture> _sprites = new List<ScreenTexture>();

        /// <summary>
        /// By default a screen is named after its runtime type, lowercased, e.g. a subclass
        /// TitleScreen is named "titlescreen". Screens start hidden.
        /// </summary>
        public GuiScreen(){ Name = this.GetType().Name.ToLower(); IsVisible = false; }
        public virtual void Draw(SpriteBatch batch)
        {
            foreach (ScreenTexture tex in _sprites)
            {
                tex.Draw(batch);
            }
        }
        public virtual void Update(GameTime time) { }
        /// <summary>
        /// ScreenManager.Draw skips the current screen while IsVisible is false, so an override
        /// that does not call base leaves the screen undrawn.
        /// </summary>
        public virtual void OnEnter() { IsVisible = true; }
        public virtual void OnExit() { IsVisible = false; }
        public virtual void onPressed(int idx, ButtonEventID btn) { }
        public virtual void onReleased(int idx, ButtonEventID btn) { }
    }
}
