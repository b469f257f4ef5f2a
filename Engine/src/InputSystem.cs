/*
 * Polls the keyboard and each gamepad once per frame and maps their keys and buttons onto shared
 * ButtonEventIDs. It tells registered components about presses, releases and the frame update.
 * Keyboard input counts as controller 0, so it shares a state table with the first gamepad. A
 * per-controller table of held buttons answers isButtonDown between frames. Press and release
 * events come from comparing this frame's snapshot with the previous one, and Update stores the
 * new snapshot for the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Engine;

namespace Engine
{
    public class InputSystem
    {
        /// <summary>
        /// Notified in registration order; duplicates are kept.
        /// </summary>
        private List<InputComponent> _components;
        private KeyboardState _prevKeyboardState;
        /// <summary>
        /// Seeded in the constructor and overwritten every Update, keyed by PlayerIndex.
        /// </summary>
        private Dictionary<PlayerIndex, GamePadState> _prevGamepadState;

        private Dictionary<Keys, ButtonEventID> _keyboardMapping;
        /// <summary>
        /// Only the four direction ids have an entry.
        /// </summary>
        private Dictionary<ButtonEventID, MenuEventID> _menuEventMapping;
        /// <summary>
        /// Several buttons map to one id, so D-pad up and thumbstick up both yield btn_Up.
        /// </summary>
        private Dictionary<Buttons, ButtonEventID> _gamepadMapping;

        private List<Keys> _keys;

        /// <summary>
        /// Indexed by controller slot, 0 to NumControllers - 1.
        /// </summary>
        private InputState[] _inputStates;

        /// <summary>
        /// Holds one controller's held buttons, with an entry for every ButtonEventID so that a
        /// lookup by any id finds a value.
        /// </summary>
        private class InputState
        {
            public Dictionary<ButtonEventID, bool> _buttonStates;

            public bool getButtonState(ButtonEventID btn)
            {
                return _buttonStates[btn];
            }

            public InputState()
            {
                /* maps button to whether the button is depressed or not */
                _buttonStates = new Dictionary<ButtonEventID, bool>();
                // btn_A only selects the enum type; GetValues returns all of its members.
                List<Enum> vals = Engine.Utility.GetValues(ButtonEventID.btn_A);
                foreach (ButtonEventID btn in vals)
                {
                    _buttonStates.Add(btn, false);
                }
            }
        }

        public static bool IsDirection(ButtonEventID btn)
        {
            switch (btn)
            {
                case ButtonEventID.btn_Down:
                case ButtonEventID.btn_Left:
                case ButtonEventID.btn_Right:
                case ButtonEventID.btn_Up:
                    return true;
                default: return false;
            }
        }

        public InputSystem()
        {
            _gamepadMapping = new Dictionary<Buttons, ButtonEventID>
            {
                {Buttons.A, ButtonEventID.btn_A},
                {Buttons.B, ButtonEventID.btn_B},
                {Buttons.DPadDown, ButtonEventID.btn_Down},
                {Buttons.DPadUp, ButtonEventID.btn_Up},
                {Buttons.DPadLeft, ButtonEventID.btn_Left},
                {Buttons.DPadRight, ButtonEventID.btn_Right},
                {Buttons.Start, ButtonEventID.btn_Start},
                {Buttons.LeftThumbstickLeft, ButtonEventID.btn_Left},
                {Buttons.LeftThumbstickRight, ButtonEventID.btn_Right},
                {Buttons.LeftThumbstickUp, ButtonEventID.btn_Up},
                {Buttons.LeftThumbstickDown, ButtonEventID.btn_Down}
            };

            _keys = new List<Keys>();
            _keys.Add(Keys.Up);
            _keys.Add(Keys.Down);
            _keys.Add(Keys.Right);
            _keys.Add(Keys.Left);
            // Space maps to btn_A and the key named A maps to btn_B.
            _keyboardMapping = new Dictionary<Keys, ButtonEventID>
            {
                {Keys.Space, ButtonEventID.btn_A},
                {Keys.A, ButtonEventID.btn_B},
                {Keys.Up, ButtonEventID.btn_Up},
                {Keys.Down, ButtonEventID.btn_Down},
                {Keys.Left, ButtonEventID.btn_Left},
                {Keys.Right, ButtonEventID.btn_Right},
                {Keys.Enter, ButtonEventID.btn_Start}
            };

            _menuEventMapping = new Dictionary<ButtonEventID, MenuEventID>();

            _menuEventMapping.Add(ButtonEventID.btn_Down, MenuEventID.me_MenuDown);
            _menuEventMapping.Add(ButtonEventID.btn_Up, MenuEventID.me_MenuUp);
            _menuEventMapping.Add(ButtonEventID.btn_Left, MenuEventID.me_MenuLeft);
            _menuEventMapping.Add(ButtonEventID.btn_Right, MenuEventID.me_MenuRight);

            // NumControllers must not exceed the four PlayerIndex values, because Update casts
            // each slot index to PlayerIndex.
            _inputStates = new InputState[Constants.NumControllers];
            for (int i = 0; i < Constants.NumControllers; i++)
            {
                _inputStates[i] = new InputState();
            }

            _components = new List<InputComponent>();

            _prevGamepadState = new Dictionary<PlayerIndex, GamePadState>();

            // Seeding the previous snapshots means a key already held at construction fires no
            // press on the first Update.
            updatePrevState();
        }

        /// <summary>
        /// Reflects the last Update; an index outside the slot range throws
        /// IndexOutOfRangeException.
        /// </summary>
        public bool isButtonDown(int controller_idx, ButtonEventID btn)
        {
            return _inputStates[controller_idx]._buttonStates[btn];
        }

        /// <summary>
        /// A component added twice receives each event twice.
        /// </summary>
        public void registerComponent(InputComponent component)
        {
            _components.Add(component);
            component.onRegister(this);
        }

        public void unregisterComponent(InputComponent component)
        {
            // List.Remove drops only the first occurrence of the component.
            _components.Remove(component);
        }

        public bool isRegistered(InputComponent component)
        {
            return _components.Contains(component);
        }

        public void Shutdown()
        {
            _components.Clear();
        }

        public void Update(GameTime time)
        {
            KeyboardState curKeyboardState = Microsoft.Xna.Framework.Input.Keyboard.GetState();

            foreach (Keys k in _keyboardMapping.Keys)
            {
                // If gamepad 0 is connected, its loop below reassigns every one of these ids, so
                // slot 0 then reports the pad's buttons alone.
                _inputStates[0]._buttonStates[_keyboardMapping[k]] = curKeyboardState.IsKeyDown(k);

                // Events fire only on the frame the key changes, so a key held for many frames
                // sends one press.
                if (wasPressed(curKeyboardState, _prevKeyboardState, k))
                    sendPressedEvent(0, k);
                else if (wasReleased(curKeyboardState, _prevKeyboardState, k))
                    sendReleasedEvent(0, k);
            }
            for (int i = 0; i < Constants.NumControllers; i++)
            {
                GamePadState curGamepadState = GamePad.GetState((PlayerIndex)i);
                // A disconnected pad keeps its old held-button table and sends no events, but its
                // snapshot is still stored below.
                if (curGamepadState.IsConnected)
                {
                    foreach (Buttons b in _gamepadMapping.Keys)
                    {
                        // A direction is down while any button mapped to it is, so a resting
                        // thumbstick does not clear a held D-pad direction.
                        _inputStates[i]._buttonStates[_gamepadMapping[b]] = _gamepadMapping.Any(m => m.Value == _gamepadMapping[b] && curGamepadState.IsButtonDown(m.Key));


                        // If D-pad left and thumbstick left go down on the same frame, btn_Left is
                        // sent as pressed twice, once for each button.
                        if (curGamepadState.IsButtonDown(b))
                        {
                            GamePadState prevGamepadState = _prevGamepadState[(PlayerIndex)i];
                            if (!prevGamepadState.IsButtonDown(b))
                            {
                                sendPressedEvent(i, b);
                                continue;
                            }
                        }

                        // Releasing thumbstick left while D-pad left is still held sends a
                        // btn_Left release, yet the held table above still shows btn_Left down.
                        if (!curGamepadState.IsButtonDown(b))
                        {
                            GamePadState prevGamepadState = _prevGamepadState[(PlayerIndex)i];
                            if (prevGamepadState.IsButtonDown(b))
                                sendReleasedEvent(i, b);
                        }
                    }
                }
                // This frame's snapshot becomes the previous state, so a change after it is
                // compared on the next frame.
                _prevGamepadState[(PlayerIndex)i] = curGamepadState;
            }
            // Saved after the loop, so the key comparisons above were made against last frame's
            // keys.
            _prevKeyboardState = curKeyboardState;

            // This runs after all of the frame's events. It iterates the live list, so registering
            // or unregistering a component from onUpdate throws InvalidOperationException.
            foreach (InputComponent c in _components)
            {
                c.onUpdate(time);
            }
        }

        /// <summary>
        /// Snapshots all four PlayerIndex values regardless of NumControllers, so Update's lookups
        /// find an entry for each slot below four.
        /// </summary>
        private void updatePrevState()
        {
            _prevKeyboardState = Microsoft.Xna.Framework.Input.Keyboard.GetState();

            // PlayerIndex.Four only selects the enum type.
            List<Enum> vals = Utility.GetValues(PlayerIndex.Four);
            foreach (PlayerIndex pi in vals)
            {
                    _prevGamepadState[pi] = GamePad.GetState(pi);
            }
        }

        private bool wasPressed(KeyboardState cur, KeyboardState prev, Keys key)
        {
            return cur.IsKeyDown(key) && (!prev.IsKeyDown(key));
        }

        private bool wasReleased(KeyboardState cur, KeyboardState prev, Keys key)
        {
            return cur.IsKeyUp(key) && (prev.IsKeyDown(key));
        }

        private void sendPressedEvent(int idx, Keys key)
        {
            // Iterating a copy lets a handler register or unregister components. A component added
            // during the event first hears the next one.
            List<InputComponent> localCopy = new List<InputComponent>(_components);
            foreach (InputComponent c in localCopy)
            {
                ButtonEventID btn = _keyboardMapping[key];
                c.onPressed(idx, btn);
            }
        }

        private void sendReleasedEvent(int idx, Keys key)
        {
            List<InputComponent> localCopy = new List<InputComponent>(_components);
            foreach (InputComponent c in localCopy)
            {
                ButtonEventID btn = _keyboardMapping[key];
                c.onReleased(idx, btn);
            }
        }

        private void sendPressedEvent(int idx, Buttons btn)
        {
            List<InputComponent> localCopy = new List<InputComponent>(_components);
            foreach (InputComponent c in localCopy)
            {
                // Handlers get only the shared id, so they cannot tell D-pad from thumbstick.
                ButtonEventID btnid = _gamepadMapping[btn];
                c.onPressed(idx, btnid);
            }
        }

        private void sendReleasedEvent(int idx, Buttons key)
        {
            List<InputComponent> localCopy = new List<InputComponent>(_components);
            foreach (InputComponent c in localCopy)
            {
                ButtonEventID btn = _gamepadMapping[key];
                c.onReleased(idx, btn);
            }
        }
    }

}
