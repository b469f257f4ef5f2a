/*
 * Two enums: seven logical button events, passed with an int index to onPressed and onReleased
 * handlers, and four menu directions.
 */
using Microsoft.Xna.Framework.Input;

namespace Engine
{
    public enum ButtonEventID
    {
        btn_A,
        btn_B,
        btn_Down,
        btn_Up,
        btn_Left,
        btn_Right,
        btn_Start,
    }

    public enum MenuEventID
    {
        me_MenuLeft,
        me_MenuRight,
        me_MenuUp,
        me_MenuDown,
    }
}
