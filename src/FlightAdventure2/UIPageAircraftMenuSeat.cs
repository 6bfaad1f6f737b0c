/*
 * Lets the player move the pilot's head position, and with it the cockpit camera, using the pad,
 * within fixed bounds on each axis. The D-pad and shoulder buttons are read as held buttons, so
 * the position moves by 0.005 on every Update while they are down. Each step writes the new
 * position into UserSettings.headPosition and calls aircraft.UpdateGeneral so the view follows.
 * previousMode and cancelPosition must be set by the aircraft menu before this page is shown.
 * Start and B use them to undo every change, A keeps the new position, and Y resets to the stored
 * original.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;


namespace FlightAdventure2
{
    public class UIPageAircraftMenuSeat : UIPage
    {
        public UserSettings settings;
        public AircraftObject aircraft;
        public Camera camera;
        /// <summary>
        /// Set by the aircraft menu's seat row before navigation. This page never assigns either
        /// field itself.
        /// </summary>
        public CameraMode previousMode;
        public Vector3 cancelPosition;

        public override void Update(GameTime gameTime, FAGamePadState gamepad, UIPageContainer pageContainer)
        {
            base.Update(gameTime, gamepad, pageContainer);
            // Reads the raw held state rather than a single-press flag, so holding left moves the
            // head on every Update.
            if (gamepad.State.DPad.Left == ButtonState.Pressed)
            {
                // The bound is checked before the step, so the value can end one step past the
                // limit. For example, Z = 0.044 becomes 0.049.
                if (aircraft.Pilot1HeadOriginalPosition.Z < 0.045f)
                {
                    // Changing one component in place only compiles because
                    // Pilot1HeadOriginalPosition is a field, not a property.
                    aircraft.Pilot1HeadOriginalPosition.Z += 0.005f;
                }
                // Every adjustment copies the new position into the settings and refreshes the
                // aircraft, so the stored value and the view stay in step.
                settings.headPosition = aircraft.Pilot1HeadOriginalPosition;
                aircraft.UpdateGeneral();          
            }

            if (gamepad.State.DPad.Right == ButtonState.Pressed)
            {
                if (aircraft.Pilot1HeadOriginalPosition.Z > -0.045f)
                {
                    aircraft.Pilot1HeadOriginalPosition.Z -= 0.005f;
                }
                settings.headPosition = aircraft.Pilot1HeadOriginalPosition;
                aircraft.UpdateGeneral();           
            }


            if (gamepad.State.DPad.Up == ButtonState.Pressed)
            {
                // Up and Down move Y between about 0.51 and 0.70, checked the same way before each
                // step.
                if (aircraft.Pilot1HeadOriginalPosition.Y < 0.70f)
                {
                    aircraft.Pilot1HeadOriginalPosition.Y += 0.005f;
                }
                settings.headPosition = aircraft.Pilot1HeadOriginalPosition;
                aircraft.UpdateGeneral();           
            }
            if (gamepad.State.DPad.Down == ButtonState.Pressed)
            {
                if (aircraft.Pilot1HeadOriginalPosition.Y > 0.51f)
                {
                    aircraft.Pilot1HeadOriginalPosition.Y -= 0.005f;
                }
                settings.headPosition = aircraft.Pilot1HeadOriginalPosition;
                aircraft.UpdateGeneral();
            }

            if (gamepad.State.Buttons.LeftShoulder == ButtonState.Pressed)
            {
                // The shoulder buttons move X between about 4.05 and 4.315. The left button
                // decreases X and the right button increases it.
                if (aircraft.Pilot1HeadOriginalPosition.X > 4.05f)
                {
                    aircraft.Pilot1HeadOriginalPosition.X -= 0.005f;
                }
                settings.headPosition = aircraft.Pilot1HeadOriginalPosition;
                aircraft.UpdateGeneral();
            }

            if (gamepad.State.Buttons.RightShoulder == ButtonState.Pressed)
            {
                if (aircraft.Pilot1HeadOriginalPosition.X < 4.315f)
                {
                    aircraft.Pilot1HeadOriginalPosition.X += 0.005f;
                }
                settings.headPosition = aircraft.Pilot1HeadOriginalPosition;
                aircraft.UpdateGeneral();
            }

            //--- Y = Reset:
            if (gamepad.YSingle)
            {
                // Y restores settings.originalHeadPosition but stays on this page, so the user can
                // keep adjusting from there.
                camera.SettingPilotPositionActive = true;
                aircraft.Pilot1HeadOriginalPosition = settings.originalHeadPosition;
                settings.headPosition = aircraft.Pilot1HeadOriginalPosition;
                aircraft.UpdateGeneral();
            }

            //--- Start, B- Cancel:
            if (gamepad.StartSingle)
            {
                // Start puts back the position saved on entry, restores the earlier camera mode,
                // clears the pilot-position flag and leaves the menus entirely.
                aircraft.Pilot1HeadOriginalPosition = cancelPosition;
                settings.headPosition = aircraft.Pilot1HeadOriginalPosition;
                aircraft.UpdateGeneral();
                camera.cameraMode = previousMode;
                camera.UpdateViewMatrix(false, false, Vector3.UnitX);
                camera.SettingPilotPositionActive = false;
                exitMenus = true;
            }

            if (gamepad.BSingle)
            {
                // B undoes the changes the same way as Start but goes back to
                // pageContainer.UIPageAircraft instead of closing the menus.
                aircraft.Pilot1HeadOriginalPosition = cancelPosition;
                settings.headPosition = aircraft.Pilot1HeadOriginalPosition;
                aircraft.UpdateGeneral();
                camera.cameraMode = previousMode;
                camera.UpdateViewMatrix(false, false, Vector3.UnitX);
                camera.SettingPilotPositionActive = false;
                nextUIPage = pageContainer.UIPageAircraft;
                nextPageRequest = true;
                turnLeft = false;
            }
            
            //--- A:
            if (gamepad.ASingle)
            {
                // A keeps the adjusted position, which the D-pad and bumper handlers have already
                // written to the settings, and only restores the camera.
                camera.cameraMode = previousMode;
                camera.UpdateViewMatrix(false, false, Vector3.UnitX);
                camera.SettingPilotPositionActive = false;
                nextUIPage = pageContainer.UIPageAircraft;
                nextPageRequest = true;
                turnLeft = false;
            }
        }

        public override void Draw()
        {
            // Clears to transparent rather than to the solid colour used by the list pages.
            device.Clear(Color.Transparent);
            DrawSetAndCancelAndReset();
            // The labels are placed around the D-pad image at (295, 320) and the bumper images at
            // x = 40 and x = 550, matching the direction each button moves the head.
            spriteBatch.DrawString(spriteFont, "Up", new Vector2(325, 275),
                Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Down", new Vector2(300, 410),
                Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Left", new Vector2(230, 345),
                Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Right", new Vector2(397, 345),
                Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Front", new Vector2(55, 355),
                Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Back", new Vector2(575, 355),
                Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);

            spriteBatch.Draw(texture, new Vector2(295, 320), DigitalPad,
                Color.White, 0, new Vector2(0, 0), 1f, SpriteEffects.None, 0);
            spriteBatch.Draw(texture, new Vector2(40, 400), LeftBumper,
                Color.White, 0, new Vector2(0, 0), 1f, SpriteEffects.None, 0);
            spriteBatch.Draw(texture, new Vector2(550, 400), RightBumper,
                Color.White, 0, new Vector2(0, 0), 1f, SpriteEffects.None, 0);
        }
    }
}
