using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Engine;

namespace VELDARIX
{
    /// <summary>
    /// Toggles physics debug drawing when A and Start are both held on pad 0.
    /// </summary>
    class DebugInputComponent : InputComponent
    {
        public DebugInputComponent() : base()
        {

        }

        public override void onPressed(int idx, ButtonEventID btn)
        {
            // Fires on whichever of the two is pressed second, so the toggle happens once per
            // chord.
            if (btn == ButtonEventID.btn_A || btn == ButtonEventID.btn_Start)
            {
                if(_inputSystem.isButtonDown(0, ButtonEventID.btn_A) && _inputSystem.isButtonDown(0, ButtonEventID.btn_Start))
                {
                    Constants.DebugPhysics = !Constants.DebugPhysics;
                }
            }
        }
    }
}
