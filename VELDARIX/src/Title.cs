/*
 * Title screen: shows a full-screen background and plays the shell music while visible. On Start
 * it asks the engine to pick a save device, and moves on to character selection only when a
 * storage device is available.
 */
using Microsoft.Xna.Framework;
using Engine;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace VELDARIX
{
    class Title : GuiScreen
    {
        private ScreenTexture _background;

        public Title()
        {
            _background = new ScreenTexture("Textures\\title-size", Vector2.Zero);
            _background.Position = new Vector2(0, 0);
            _sprites.Add(_background);
        }

        public override void OnEnter()
        {
            Globals.Sound.PlayMusic("shell_music");
            IsVisible = true; 
        }

        public override void OnExit()
        {
            IsVisible = false;
        }

        public void OnSaveDeviceChosen()
        {
            if (Globals.Save.HasStorageDevice)
            {
                Globals.Sound.PlaySound("start");
                Globals.ScreenManager.SetScreen("CharacterSelect");
            }
        }

        // on a press of Start, choose the storage device for the
        // save game info.
        public override void onPressed(int idx, Engine.ButtonEventID btn)
        {
            if (btn == Engine.ButtonEventID.btn_Start)
            {
                // The pad that pressed Start is mapped to player 0.
                Common.PhysToPlayer[idx] = 0;

                // The choice finishes through the OnSaveDeviceChosen callback. If no storage
                // device is available then, the title screen stays.
                Globals.Save.ChooseSaveDevice(
                    idx, 
                    new Engine.Save.FinishedCallback(OnSaveDeviceChosen));
            }
        }
    }
}
