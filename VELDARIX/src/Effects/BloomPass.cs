/*
 * Adds bloom to a scene drawn off-screen. Init loads three shaders and creates one full-size and
 * two half-size render targets; it must run before anything else. A frame is drawn between
 * BeginPass and EndPass so it lands in the scene target, then Draw runs a bright-pass, a
 * horizontal blur and a vertical blur between the half-size targets. Draw then blends that blur
 * with the untouched scene onto the back buffer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace VELDARIX.Effects
{
    internal class BloomPass
    {
        #region Fields

        private GraphicsDevice _graphicsDevice;
        private SpriteBatch _spriteBatch;

        /// <summary>
        /// Only the scene target has full back-buffer size and a depth buffer; the other two are
        /// half size and take turns as source and destination during the blur.
        /// </summary>
        private RenderTarget2D _sceneTarget;
        private RenderTarget2D _blurTarget;
        private RenderTarget2D _finalTarget;

        private Effect _bloomThresholdEffect;
        private Effect _bloomFinalEffect;
        private Effect _gaussianBlurEffect;

        /// <summary>
        /// Set once by the constructor and sent to the shaders again on every Draw.
        /// </summary>
        private float Threshold { get; set; }
        private float BlurAmount { get; set; }
        private float RawIntensity { get; set; }
        private float BloomIntensity { get; set; }
        private float RawSaturation { get; set; }
        private float BloomSaturation { get; set; }

        #endregion Fields

        #region Constructor

        public BloomPass(float threshold, float blur, float intensity, float bloom_intensity, float saturation, float bloom_saturation)
        {
            this.Threshold = threshold;
            this.BlurAmount = blur;
            this.RawIntensity = intensity;
            this.BloomIntensity = bloom_intensity;
            this.RawSaturation = saturation;
            this.BloomSaturation = bloom_saturation;
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Targets are sized from the back buffer as it is now, so a later resize is not picked up.
        /// For example, 1280x720 gives 640x360 half targets, and integer division drops the odd
        /// pixel of a 1281-wide buffer.
        /// </summary>
        public void Init(ContentManager Content, GraphicsDevice graphics_device)
        {
            _graphicsDevice = graphics_device;
            _spriteBatch = new SpriteBatch(_graphicsDevice);

            _bloomThresholdEffect = Content.Load<Effect>("Shaders\\BloomThreshold");
            _gaussianBlurEffect = Content.Load<Effect>("Shaders\\GaussianBlur");
            _bloomFinalEffect = Content.Load<Effect>("Shaders\\BloomFinal");

            PresentationParameters pp = _graphicsDevice.PresentationParameters;
            _sceneTarget = new RenderTarget2D(_graphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, false, pp.BackBufferFormat, pp.DepthStencilFormat, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
            _blurTarget = new RenderTarget2D(_graphicsDevice, pp.BackBufferWidth / 2, pp.BackBufferHeight / 2, false, pp.BackBufferFormat, DepthFormat.None);
            _finalTarget = new RenderTarget2D(_graphicsDevice, pp.BackBufferWidth / 2, pp.BackBufferHeight / 2, false, pp.BackBufferFormat, DepthFormat.None);
        }

        /// <summary>
        /// Must be paired with EndPass around the scene drawing, because Draw reads whatever landed
        /// in the scene target.
        /// </summary>
        public void BeginPass()
        {
            _graphicsDevice.SetRenderTarget(_sceneTarget);
        }

        public void EndPass()
        {
            _graphicsDevice.SetRenderTarget(null);
        }

        public void Draw()
        {
            // Slot 1 is where the final shader samples the raw scene.
            _graphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;

            _bloomThresholdEffect.Parameters["threshold"].SetValue(this.Threshold);
            // Drawing the full-size scene into the half-size target also downsamples it.
            DrawTextureToRenderTarget(_sceneTarget, _finalTarget, _bloomThresholdEffect);

            // The step is one texel across, e.g. 1/640 = 0.0015625 for a 640-wide target. The next
            // pass steps one texel down, so together the two passes give a 2D blur whose result
            // ends up back in _finalTarget.
            _gaussianBlurEffect.Parameters["uvStep"].SetValue(new Vector2(1f / _finalTarget.Width, 0f));
            DrawTextureToRenderTarget(_finalTarget, _blurTarget, _gaussianBlurEffect);

            _gaussianBlurEffect.Parameters["uvStep"].SetValue(new Vector2(0f, 1f / _finalTarget.Height));
            DrawTextureToRenderTarget(_blurTarget, _finalTarget, _gaussianBlurEffect);

            // Unbinds the scene target so it can be sampled, and sends the final draw to the back
            // buffer.
            _graphicsDevice.SetRenderTarget(null);

            _bloomFinalEffect.Parameters["rawIntensity"].SetValue(this.RawIntensity);
            _bloomFinalEffect.Parameters["bloomIntensity"].SetValue(this.BloomIntensity);
            _bloomFinalEffect.Parameters["rawSaturation"].SetValue(this.RawSaturation);
            _bloomFinalEffect.Parameters["bloomSaturation"].SetValue(this.BloomSaturation);
            // The final shader combines the blurred bloom (slot 0, drawn by the sprite batch) with
            // the raw scene from slot 1 using the intensity and saturation values. Applying the
            // effect binds slot 1 from its sceneTexture parameter, so the scene is set there.
            _bloomFinalEffect.Parameters["sceneTexture"].SetValue(_sceneTarget);

            _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, _bloomFinalEffect);
            // Stretches the half-size bloom to the full viewport.
            _spriteBatch.Draw(_finalTarget, new Rectangle(0, 0, _graphicsDevice.Viewport.Width, _graphicsDevice.Viewport.Height), Color.White);
            _spriteBatch.End();
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Opaque blending overwrites the target, and the source is stretched to the target's size.
        /// </summary>
        private void DrawTextureToRenderTarget(Texture2D texture, RenderTarget2D target, Effect effect)
        {
            _graphicsDevice.SetRenderTarget(target);

            _spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, effect);
            _spriteBatch.Draw(texture, new Rectangle(0, 0, target.Width, target.Height), Color.White);
            _spriteBatch.End();
        }

        #endregion Private Methods
    }
}
