/*
 * Shows and edits the player's option settings. Two entries open sub-pages, and the others toggle
 * a flag in the shared settings, the gate lights on pylons, or free-flight speed damage. Update
 * raises redrawRequired every frame, moves the selection with up and down, applies the A action
 * for the selected row, and sets the page-change or exit flags for B and Start. Draw reads the
 * same objects back to print each row's current value, so a toggle appears on the next draw. When
 * the player has joined a multiplayer session as a client, the speed-damage row shows the host's
 * value instead, and A on it does nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FlightAdventure2
{
    public class UIPageOptionsMenu : UIPage
    {
        /// <summary>
        /// These references are public and are dereferenced in Update and Draw without null checks,
        /// so settings, pylons and multiplayer must be assigned before the page is first updated or
        /// drawn.
        /// </summary>
        public UserSettings settings;
        public Pylons pylons;
        public GuideInteraction guide;
        public Multiplayer multiplayer;
        public int settingsMenuSelectionIndex = 0;
        private int settingsMenuEntries = 7;

        public override void Update(GameTime gameTime, FAGamePadState gamepad,
                                     UIPageContainer pageContainer)
        {
            base.Update(gameTime, gamepad, pageContainer);

            // Set on every update, not only after a change, so the flag is raised each frame
            // whether or not an option moved.
            redrawRequired = true;

            if (gamepad.downSingle) settingsMenuSelectionIndex = NextOption(true, settingsMenuSelectionIndex, settingsMenuEntries);
            if (gamepad.upSingle)   settingsMenuSelectionIndex = NextOption(false, settingsMenuSelectionIndex, settingsMenuEntries);

            if (gamepad.ASingle)
            {
                switch (settingsMenuSelectionIndex) // Activated when user pushes 'A' button
                {
                    case 0:     // Aircraft
                        nextUIPage = pageContainer.UIPageAircraft;
                        nextPageRequest = true;
                        turnLeft = true;
                        break;

                    case 1:     // Sound
                        nextUIPage = pageContainer.UIPageSoundMenu;
                        nextPageRequest = true;
                        turnLeft = true;
                        break;

                    case 2:     // Guide
                        settings.hideOnScreenInstructions = !settings.hideOnScreenInstructions;
                        break;

                    case 3:     // Inverted Y
                        settings.InvertYView = !settings.InvertYView;
                        break;

                    case 4:
                        // Gate lights live on the pylons object rather than in the settings, and
                        // Draw reads pylons.lightsOn directly to choose the ON or OFF label.
                        pylons.lightsOn = !pylons.lightsOn;
                        break;


                    case 5:     // Rumble
                        settings.rumbleEnabled = !settings.rumbleEnabled;

                        redrawRequired = true;
                        break;

                    case 6:
                        // A client in a session cannot change speed damage, because the value in
                        // effect there comes from the host. With no session, or as host, the
                        // free-flight value is flipped by reading its current state and writing
                        // the opposite.
                        if (multiplayer.SessionExists() && !multiplayer.Host)
                        {
                            // Disallow, this will be set inside a race and updated by the flight simulation.
                        }
                        else
                        {
                            settings.SetFreeFlightVaDamageStatus(!settings.IsFreeFlightVaDamageStatusON());
                        }
                        break;
                }
            }

            // Cancel
            if (gamepad.StartSingle)
            {
                exitMenus = true;
            }
            // As in the other list pages, B is checked last, so its nextUIPage wins if A also
            // requested a page in the same update.
            if (gamepad.BSingle) // OR
            {
                nextUIPage = pageContainer.UIPageInstructionsOptionsMenu;
                nextPageRequest = true;
                turnLeft = false;
            }
        }

        public override void Draw()
        {
            device.Clear(Color.DarkOliveGreen);
            DrawMainBackground();
            DrawSelectAndBack();

            // Draw name of menu
            spriteBatch.DrawString(spriteFont, "Options Menu", new Vector2(10, 10), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);

            // Write menu selection list
            int mx = 50;
            spriteBatch.DrawString(spriteFont, "AIRCRAFT Menu", new Vector2(mx, mainMenuYs[1]), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "SOUND Menu", new Vector2(mx, mainMenuYs[2]), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Show instructions on screen: " + settings.GetShowInstructionsStatus(), new Vector2(mx, mainMenuYs[3]), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            spriteBatch.DrawString(spriteFont, "Invert Camera Y: " + settings.GetInvertYView(), new Vector2(mx, mainMenuYs[4]), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            if (pylons.lightsOn)
                spriteBatch.DrawString(spriteFont, "Gate Lights: ON", new Vector2(mx, mainMenuYs[5]), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            else
                spriteBatch.DrawString(spriteFont, "Gate Lights: OFF", new Vector2(mx, mainMenuYs[5]), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);

            spriteBatch.DrawString(spriteFont, "Controller Rumble: " + settings.GetRumbleStatus(), new Vector2(mx, mainMenuYs[6]), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            // Uses the same condition as the entry-6 guard in Update, so the label and the blocked
            // toggle agree: a client sees the host's speed-damage value, read from
            // ClientAircraftPose, as a fixed line.
            if (multiplayer.SessionExists() && !multiplayer.Host)
            {
                if (multiplayer.ClientAircraftPose.vaDamageHostStatus) 
                {
                    // If speed damage is ON, then we can't turn it off.
                    spriteBatch.DrawString(spriteFont, "HOST speed damage setting: ON", new Vector2(mx, mainMenuYs[7]), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);        
                }
                else
                {
                    // If speed damage is OFF, then we can't turn it on.
                    spriteBatch.DrawString(spriteFont, "HOST speed damage setting: OFF", new Vector2(mx, mainMenuYs[7]), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);        
                }
            }
            else
            {
                spriteBatch.DrawString(spriteFont, "Free Flight speed damage: " + settings.GetFreeFlightVaDamageStatus(), new Vector2(mx, mainMenuYs[7]), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            }

            // With mx at 50, the arrow is drawn at x 15. Selection index i points at
            // mainMenuYs[i+1], so for example index 4 marks the Gate Lights row at mainMenuYs[5].
            Rectangle ReplayArrowGreenCurrent = new Rectangle(mx - 35,
                                                              mainMenuYs[settingsMenuSelectionIndex + 1] + 4,
                                                              30,
                                                              30);
            spriteBatch.Draw(texture, ReplayArrowGreenCurrent,
                             ReplayArrowGreen,
                             Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0);
        }
    }
}
