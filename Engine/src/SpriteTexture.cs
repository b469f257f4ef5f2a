/*
 * Supplies a texture and source rectangle for a sprite: either a fixed region of one Texture2D or
 * a named animation in a SpriteSheet. The Animated flag, set at construction, decides which fields
 * each method reads. For animations, Update steps the frame index by elapsed time, and
 * GetSourceRect looks the current frame up by name.
 */
using SpriteSheetRuntime;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Engine
{
    public class SpriteTexture
    {
        SpriteSheet _spriteSheet;
        string _name;
        int _curFrameIndex;
        float _timeOnCurFrame;
        Texture2D _texture;
        Rectangle _sourceRect;

        public float Duration { get; set; }

        /// <summary>
        /// Returns to the first frame but keeps the time already spent on the frame.
        /// </summary>
        public void Reset()
        {
            _curFrameIndex = 0;
        }

        public bool IsLooping { get; set; }

        public float SecondsPerFrame { get; set; }

        bool _bPlaying = true;
        /// <summary>
        /// Update returns early while stopped, freezing the current frame.
        /// </summary>
        public void Stop()
        {
            _bPlaying = false;
        }

        public void Play()
        {
            _bPlaying = true;
        }

        public bool Animated { get; private set; }

        /// <summary>
        /// Shares the sheet and texture, but starts at frame 0 with no time accumulated and
        /// playing.
        /// </summary>
        public SpriteTexture(SpriteTexture other)
        {
            _spriteSheet = other._spriteSheet;
            _name = other._name;
            _texture = other._texture;
            _sourceRect = other._sourceRect;
            Animated = other.Animated;
            Duration = other.Duration;
            SecondsPerFrame = other.SecondsPerFrame;
            _curFrameIndex = 0;
            IsLooping = other.IsLooping;
        }

        public SpriteTexture(SpriteSheet spriteSheet, string name)
        {
            Animated = true;

            _spriteSheet = spriteSheet;
            _name = name;
            _curFrameIndex = 0;
            Duration = spriteSheet.time;
            // The sheet's time is split evenly across frames: 1.0 s over 10 frames gives 0.1 s per
            // frame.
            SecondsPerFrame = Duration / spriteSheet.NumFrames;
            IsLooping = true;
        }

        public SpriteTexture(Texture2D tex_in, Rectangle? rect_in = null)
        {
            Animated = false;

            _texture = tex_in;
            if (rect_in != null)
                _sourceRect = (Rectangle)rect_in;
            else
                _sourceRect = new Rectangle(0, 0, tex_in.Width, tex_in.Height);
        }

        public Rectangle GetSourceRect()
        {
            if(Animated)
            {
                // Frame names are 1-based and padded to four digits, so index 0 of "run" looks up
                // "run_0001".
                string name = _name + String.Format("_{0:0000}", _curFrameIndex + 1);
                return _spriteSheet.SourceRectangle(_spriteSheet.GetIndex(name));
            }

            return _sourceRect;
        }

        public Texture2D GetTexture()
        {
            if(Animated)
                return _spriteSheet.Texture;
            return _texture;
        }

        public void Update(GameTime gameTime)
        {
            if (!Animated || !_bPlaying)
                return;

            _timeOnCurFrame += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // A long frame can step several times: 0.25 s at 0.1 s per frame steps twice and keeps
            // 0.05 s.
            while (_timeOnCurFrame > SecondsPerFrame)
            {
                _timeOnCurFrame -= SecondsPerFrame;

                if (IsLooping)
                {
                    _curFrameIndex = (_curFrameIndex + 1) % _spriteSheet.NumFrames;
                }
                else
                {
                    // A non-looping animation stops on its last frame, such as index 9 of 10, and
                    // stays there.
                    _curFrameIndex = Math.Min(_curFrameIndex + 1, _spriteSheet.NumFrames - 1);
                }
            }
        }
    }
}
