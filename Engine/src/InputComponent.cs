/*
 * Base for objects that receive per-controller press and release events and a per-frame update
 * from an InputSystem, overriding only the hooks they need.
 */
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Input; // for buttons, keys, etc

namespace Engine
{
    public class InputComponent
    {
        protected InputSystem _inputSystem;
        public bool IsEnabled {get;set;}

        public virtual void onPressed(int idx, ButtonEventID btn) { }
        public virtual void onReleased(int idx, ButtonEventID btn) { }
        public virtual void onUpdate(GameTime gameTime) { }
        /// <summary>
        /// Called by registerComponent, so a component can query button states.
        /// </summary>
        public void onRegister(InputSystem input_system)
        {
            _inputSystem = input_system;
        }
    }

}
