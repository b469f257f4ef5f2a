/*
 * Runs a one-shot countdown. Start loads the configured duration and fires the start callback.
 * Each Update then subtracts the frame time, and the finished callback fires once, on the frame
 * the remaining time drops to zero or below.
 */
using Microsoft.Xna.Framework;
using Engine;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{
    public class ActionTimer
    {
        public bool IsActive { get { return _timer > 0; } }
        float _timer;
        float _time;
        ActionTimerCallback _startCallback;
        ActionTimerCallback _finishedCallback;

        public ActionTimer(float time, ActionTimerCallback startCallback, ActionTimerCallback finishedCallback) 
        {
            _time = time;
            _startCallback = startCallback;
            _finishedCallback = finishedCallback;
        }

        public void Start() { _timer = _time;
        if(_startCallback != null) _startCallback();
        }

        public bool Update(GameTime time)
        {
            if (IsActive)
            {
                float elapsed = (float)time.ElapsedGameTime.TotalSeconds;
                _timer -= elapsed;
                // IsActive is checked again after the subtraction, so only the crossing frame
                // fires the finished callback and returns false. Later calls skip the block
                // entirely.
                if (!IsActive)
                {
                    if (_finishedCallback != null) _finishedCallback();
                    return false;
                }
                return true;
            }
            return false;
        }
    }
}
