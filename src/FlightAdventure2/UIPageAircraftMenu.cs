/*
 * Shows the aircraft settings list, lets the pad move a cursor over seven rows, and applies the
 * chosen row's action when A is pressed. Update changes the shared UserSettings, HUD and Camera
 * objects directly, so the new values take effect at once, and Draw reads the same objects back to
 * render each row. Two rows open sub-pages through the page container. The seat row first stores
 * the camera mode and head position on the seat page so that page can undo them. In the demo, four
 * start positions can be cycled through and previewed, but they are replaced with rw15 whenever
 * the page is left with Start or B.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace FlightAdventure2
{
    public class UIPageAircraftMenu : UIPage
    {
        public UserSettings settings;
        public Camera camera;
        public HUD hud;
        public int settingsMenuPlaneSectionIndex = 0;
        /// <summary>
        /// Seven rows, indices 0 to 6. These match the switch cases in Update and the rows drawn at
        /// mainMenuYs[1] to mainMenuYs[7] in Draw.
        /// </summary>
        int settingsMenuPlaneSectionEntries = 7;

        public override bool AllowInstruments()
        {
            return true;
        }

        public override void Update(GameTime gameTime, FAGamePadState gamepad, UIPageContainer pageContainer)
        {
            base.Update(gameTime, gamepad, pageContainer);
            // Set on every Update, not only on input, so cursor moves and changed values always
            // reach the screen.
            redrawRequired = true;
            // NextOption steps the index forward for down (true) or back for up (false), using the
            // entry count as the bound.
            if (gamepad.downSingle) settingsMenuPlaneSectionIndex = NextOption(true, settingsMenuPlaneSectionIndex, settingsMenuPlaneSectionEntries);
            if (gamepad.upSingle) settingsMenuPlaneSectionIndex = NextOption(false, settingsMenuPlaneSectionIndex, settingsMenuPlaneSectionEntries);
            //--- Start, B:
            if (gamepad.StartSingle)
            {
                exitMenus = true;
                // In the demo, leaving the menu swaps the four restricted start positions for
                // rw15, so the user can select them here but never start from them.
                if (isDemoVersion && (settings.planeStartPosition == PlaneStartPositions.dirt ||
                             settings.planeStartPosition == PlaneStartPositions.ElephantCup ||
                             settings.planeStartPosition == PlaneStartPositions.hangar3 ||
                             settings.planeStartPosition == PlaneStartPositions.WestCoast))
                {
                    settings.planeStartPosition = PlaneStartPositions.rw15;
                }
            }

            // B goes back to the options menu. turnLeft is false when returning to a parent page
            // and true when opening a sub-page, throughout these menu pages.
            if (gamepad.BSingle)
            {
                nextUIPage = pageContainer.UIPageOptionsMenu;
                nextPageRequest = true;
                turnLeft = false;
                // Same demo rule as for Start, because B also leaves this page.
                if (isDemoVersion && (settings.planeStartPosition == PlaneStartPositions.dirt ||
                             settings.planeStartPosition == PlaneStartPositions.ElephantCup ||
                             settings.planeStartPosition == PlaneStartPositions.hangar3 ||
                             settings.planeStartPosition == PlaneStartPositions.WestCoast))
                {
                    settings.planeStartPosition = PlaneStartPositions.rw15;
                }
            }

            //--- A:
            if (gamepad.ASingle)
            {
                // Each case index is the row index. A row's label in Draw sits at mainMenuYs[index
                // + 1].
                switch (settingsMenuPlaneSectionIndex)
                {
                    case (0) :
                        settings.SetNextPlaneStartPosition();
                        redrawRequired = true;
                        break;
                    case (1) :
                        settings.SetNextInstrumentDisplay();
                        // The first argument is true whenever the camera is not in the
                        // InsideAircraft mode, so the HUD is placed for the current view right
                        // after the size changes.
                        hud.SetInstrumentPosition(!(camera.cameraMode == CameraMode.InsideAircraft),
                            settings);
                        redrawRequired = true;
                        break;
                    case (2) :
                        settings.SetNextStickLayout();
                        redrawRequired = true;
                        break;
                    case (3):
                        settings.InvertYElevator = !settings.InvertYElevator;
                        redrawRequired = true;
                        break;
                    case (4):
                        settings.swapPowerControls = !settings.swapPowerControls;
                        redrawRequired = true;
                        break;
                    case (5) :
                        // The current camera mode must be stored before it is overwritten a few
                        // lines below. Otherwise cancelling on the seat page would restore
                        // InsideAircraft instead of the view the user had.
                        pageContainer.UIPageAircraftMenuSeat.previousMode = camera.cameraMode;
                        // Vector3 is a struct, so this stores a copy that the seat page's later
                        // edits to the head position do not change.
                        pageContainer.UIPageAircraftMenuSeat.cancelPosition =
                            pageContainer.UIPageAircraftMenuSeat.aircraft.Pilot1HeadOriginalPosition;
                        camera.cameraMode = CameraMode.InsideAircraft;
                        camera.SettingPilotPositionActive = true;
                        // The view matrix is rebuilt now, so the cockpit view is already in place
                        // when the seat page first draws.
                        camera.UpdateViewMatrix(false, false, Vector3.UnitX);


                        nextUIPage = pageContainer.UIPageAircraftMenuSeat;
                        nextPageRequest = true;
                        turnLeft = true;
                        break;
                    case (6) :
                        nextUIPage = pageContainer.UIPageAircraftMenuVisibility;
                        nextPageRequest = true;
                        turnLeft = true;
                        break;
                }
            }
        }

        public override void Draw()
        {
            device.Clear(Color.DarkOliveGreen);
            DrawMainBackground();
            DrawSelectAndBack();
            spriteBatch.DrawString(spriteFont, "Airplane Menu", new Vector2(10, 10),
                Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
            int x = 100;
            // Only the first two rows pass layer depth 0.5 to DrawString. The rest pass 0.
            spriteBatch.DrawString(spriteFont, "Starting Position: " + settings.GetPlaneStartPosition(), new Vector2(x, mainMenuYs[1]),
                Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);
            spriteBatch.DrawString(spriteFont, "Instrument Size: " + settings.GetInstrumentDisplay(), new Vector2(x, mainMenuYs[2]),
                Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Flight stick: " + settings.GetStickLayout(), new Vector2(x, mainMenuYs[3]),
                Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Invert flight stick Y: " + settings.GetInvertYElevator(), new Vector2(x, mainMenuYs[4]),
                Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Swap POWER and TRIM: " + settings.GetSwapPowerControlsStatus(), new Vector2(x, mainMenuYs[5]),
                Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Adjust Seat" , new Vector2(x, mainMenuYs[6]),
                Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Set Aircraft Visibility", new Vector2(x, mainMenuYs[7]),
                Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            // Cursor square, 30 by 30, to the left of the selected row. For index 0 it sits at x =
            // 65 and y = mainMenuYs[1] + 4.
            Rectangle r = new Rectangle(x - 35, mainMenuYs[settingsMenuPlaneSectionIndex + 1] + 4, 30, 30);
            // The arrow turns red only when the cursor is on the start-position row and that row
            // shows one of the demo-restricted positions.
            if (isDemoVersion && settingsMenuPlaneSectionIndex == 0 &&
                       (settings.planeStartPosition == PlaneStartPositions.dirt ||
                        settings.planeStartPosition == PlaneStartPositions.ElephantCup ||
                        settings.planeStartPosition == PlaneStartPositions.hangar3 ||
                        settings.planeStartPosition == PlaneStartPositions.WestCoast))
            {
                spriteBatch.Draw(texture, r, ReplayArrowRed, Color.White, 0,
                   new Vector2(0, 0), SpriteEffects.None, 0);
            }
            else
            {
                spriteBatch.Draw(texture, r, ReplayArrowGreen, Color.White, 0,
                   new Vector2(0, 0), SpriteEffects.None, 0);
            }
            // This sprite appears whenever a restricted position is selected, wherever the cursor
            // is. It is drawn at 32 by 46, one third of its 96 by 138 source area, with alpha 0.8.
            if (isDemoVersion && (settings.planeStartPosition == PlaneStartPositions.dirt ||
                       settings.planeStartPosition == PlaneStartPositions.ElephantCup ||
                       settings.planeStartPosition == PlaneStartPositions.hangar3 ||
                       settings.planeStartPosition == PlaneStartPositions.WestCoast))
            {
                spriteBatch.Draw(texture, new Rectangle(465, 90, 32, 46), new Rectangle(924, 402, 96, 138),
                                          new Color(1f, 1f, 1f, 0.8f),
                                       0, new Vector2(0, 0), SpriteEffects.None, 0);
            }
        }
    }
}
