/*
 * Declares ActionTimerCallback, a delegate type taking no arguments and returning nothing.
 */
using Microsoft.Xna.Framework;

namespace Engine
{
    public delegate void ActionTimerCallback();
}
