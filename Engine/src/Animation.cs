/*
 * Keyframe animations that interpolate between consecutive keys: a point with an angle, a color,
 * or a float. Update adds elapsed seconds and lets the subclass recompute its value for the
 * current segment. Once the segment's travel time is exceeded, it moves to the next key pair and
 * carries the leftover time over. At the last key it restarts, and it stops unless looping.
 * Subclasses supply TravelTime and UpdateValue and override Restart to reset their own output.
 * Every subclass Restart reads index 1, so a key list needs at least two entries.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{    
    // base for all the different animations
    public abstract class IAnimation<T>
    {
        protected List<T> _keys;
        protected T _curKey, _destKey;
        /// <summary>
        /// Index of the key being travelled toward. The active segment runs from
        /// _keys[_curDestination - 1] to _keys[_curDestination].
        /// </summary>
        protected int _curDestination;
        protected float _curElapsed;

        protected bool _looping;

        protected abstract float TravelTime { get; }
        protected abstract void UpdateValue();

        public bool IsPlaying { get; protected set; }

        public virtual void Start() { IsPlaying = true; }
        public virtual void Pause(bool paused) { IsPlaying = paused; }
        public virtual void Stop() { IsPlaying = false; Restart(); }
        
        public IAnimation(List<T> keys, bool looping)
        {
            // Only the list is copied, so later adds or removes on the caller's list don't change
            // the sequence. ColorKey and FloatKey are classes, so their objects are still shared.
            _keys = new List<T>(keys);
            this.IsPlaying = false;
            this._looping = looping;

            // Restart is virtual, so this runs the subclass override before the subclass
            // constructor body. OffsetLERPAnimation calls Restart again once _offset is set.
            Restart();
        }

        public virtual void Restart()
        {
            _curDestination = 1;
            _curElapsed = 0;
        }

        public virtual void Update(GameTime game_time)
        {
            if (IsPlaying)
            {
                _curElapsed += (float)game_time.ElapsedGameTime.TotalSeconds;
                UpdateValue();
                if (_curElapsed > TravelTime)
                {
                    // Finished Traveling
                    _curElapsed -= TravelTime;
                    _curDestination++;
                    // Check for end
                    if (_curDestination == _keys.Count)
                    {                        
                        if (!_looping)
                            IsPlaying = false;

                        Restart();
                        return;
                    }

                    // Next Phase
                    _curKey = _keys[_curDestination - 1];
                    _destKey = _keys[_curDestination];                    
                }
            }
        }

    }
    
    /// <summary>
    /// time is the duration to travel from the previous key to this one. TravelTime reads
    /// _keys[_curDestination].time with _curDestination at least 1, so the first key's time is
    /// never used.
    /// </summary>
    public struct PointKey
    {
        public PointKey(float x, float y, float time_in, float rot)
        {
            point = new Vector2(x, y);
            time = time_in;
            rotation = rot;
        }
        public Vector2 point;
        public float time;
        public float rotation;
    }

    public abstract class IPointAnimation: IAnimation<PointKey>
    {
        public Vector2 Position { get; protected set; }
        public float Angle { get; protected set; }

        public IPointAnimation(List<PointKey> keys, bool looping)
            : base(keys, looping)
        {
        }

    }

    public class OffsetLERPAnimation: IPointAnimation
    {
        public OffsetLERPAnimation(List<PointKey> keys, Vector2 offset)
            : this(keys, offset, false)
        {
        }

        public OffsetLERPAnimation(List<PointKey> keys, Vector2 offset, bool looping)
            : base(keys, looping)
        {  
            _offset = offset;
            
            Restart();
        }

        //implement a lerping for angles that deals with wrapping
        public static float LerpAngle(float start, float end, float scale)
        {
            float diff = end - start;
            // Takes the short way round across ±π. Example: start 3.0, end -3.0 gives diff -6.0 <
            // -π. The result is WrapAngle(3.0 + 0.283 * scale), which at scale 1 wraps to about
            // -3.0.
            if (diff > MathHelper.Pi)
                return MathHelper.WrapAngle(start - (MathHelper.TwoPi - diff) * scale);
            else if (diff < -MathHelper.Pi)
                return MathHelper.WrapAngle(start + (MathHelper.TwoPi + diff) * scale);
            else
                return start + diff * scale;
        }

        Vector2 _start, _end, _offset;

        /// <summary>
        /// Key points are relative; both ends of the segment are shifted by _offset.
        /// </summary>
        private Vector2 Destination { get { return _offset + _keys[_curDestination].point; } }
        private Vector2 Origin { get { return _offset + _keys[_curDestination - 1].point; } }

        /// <summary>
        /// Puts Position on the first key plus offset so it is valid before the first Update.
        /// </summary>
        public override void Restart()
        {
            base.Restart();
            _start = _keys[0].point;
            Position = _offset + _start;
            _end = _keys[1].point;
        }

        /// <summary>
        /// The duration comes from the destination key, unlike the color and float animations,
        /// which read it from the source key.
        /// </summary>
        protected override float TravelTime { get { return _keys[_curDestination].time; } }
        // updates position and angle
        protected override void UpdateValue()
        {
            // Example: origin (0,0), destination (10,0), travel time 2 and elapsed 0.5 give
            // percent 0.25 and Position (2.5,0).
            Position = Vector2.Lerp(Origin, Destination, _curElapsed / TravelTime);
            Angle = LerpAngle(_keys[_curDestination - 1].rotation, _keys[_curDestination].rotation, _curElapsed / TravelTime);
        }
    }

    /// <summary>
    /// time is the duration from this key to the next. TravelTime reads _curKey, which never
    /// reaches the last index, so the last key's time is unused.
    /// </summary>
    public class ColorKey
    {
        public ColorKey(Color color, float time)
        {
            this.color = color;
            this.time = time;
        }

        public Color color;
        public float time;
    }

    public abstract class IColorAnimation : IAnimation<ColorKey>
    {
        public Color Color { get; protected set; }

        public IColorAnimation(List<ColorKey> keys, bool looping)
            : base(keys, looping)
        {
        }

    }

    public class ColorLERPAnimation: IColorAnimation
    {
        public ColorLERPAnimation(List<ColorKey> keys, bool looping)
            : base(keys, looping)
        {
        }

        protected override float TravelTime { get { return _curKey.time; } }

        public override void Restart()
        {
            base.Restart();

            _curKey = _keys[0];
            _destKey = _keys[1];
            // Color is set immediately so it holds the first key before any Update.
            Color = _curKey.color;
        }

        protected override void UpdateValue()
        {
            float percent = _curElapsed / _curKey.time;
            Color = Color.Lerp(_curKey.color, _destKey.color, percent);
        }
    }

    public class FloatKey
    {
        public FloatKey(float value, float time)
        {
            this.value = value;
            this.time = time;
        }

        public float value;
        public float time;
    }

    public class FloatLERPAnimation : IAnimation<FloatKey>
    {
        public float Value { get; set; }

		public FloatLERPAnimation(List<FloatKey> keys, bool looping)
			: base(keys, looping)
		{
		}

        protected override float TravelTime { get { return _curKey.time; } }

        public override void Restart()
        {
            base.Restart();

            _curKey = _keys[0];
            _destKey = _keys[1];
            // Value holds the first key right away, before playback starts.
            Value = _curKey.value;
        }

        protected override void UpdateValue()
        {
            float percent = _curElapsed / _curKey.time;
            
            // Linear blend. Example: from 2 to 6 at percent 0.25 gives 2 * 0.75 + 6 * 0.25 = 3.
            Value = _curKey.value * (1.0f - percent) + _destKey.value * percent;
        }
    }    
}
