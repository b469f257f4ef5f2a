/*
 * Contract for a context: enter and leave hooks, plus per-frame update and draw taking GameTime.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Engine
{
    public interface AbstractContext
    {
        void EnterContext();
        void LeaveContext();
        void Update(GameTime time);
        void Draw(GameTime time);
    }
}
