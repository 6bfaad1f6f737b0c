/*
 * A test menu page where the gamepad picks one of six entries. Pressing A on the first five
 * configures a batch on the shared Testing object and starts it. Pressing A on the sixth marks the
 * page as ready for a multiplayer invitation. Update moves the selection and dispatches the
 * choice, StartTest resets the run and closes the UI, and Draw shows the entries with an arrow
 * beside the selected one. The test field must be assigned before A is pressed on entries 0 to 4.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace FlightAdventure2
{
    public class UIPageTesting : UIPage
    {
        public int settingsIndex = 0;
        public Testing test;
        /// <summary>
        /// Count of selectable entries, matching the six rows Draw places at mainMenuYs[1] through
        /// mainMenuYs[6].
        /// </summary>
        private int settingsMenuSoundSectionEntries = 6;
        /// <summary>
        /// Cleared at the start of every Update and set only in a frame where A is pressed on entry
        /// 5, so SwitchToMultiplayerPossible returns true for that single frame.
        /// </summary>
        private bool inviteSwitchPossible = false;

        public override bool SwitchToMultiplayerPossible()
        {
            return inviteSwitchPossible;
        }

        public override void Update(GameTime gameTime, FAGamePadState gamepad, UIPageContainer pageContainer)
        {
            base.Update(gameTime, gamepad, pageContainer);

            inviteSwitchPossible = false;

            if (gamepad.downSingle)
                settingsIndex = NextOption(true, settingsIndex, settingsMenuSoundSectionEntries);

            if (gamepad.upSingle)
                settingsIndex = NextOption(false, settingsIndex, settingsMenuSoundSectionEntries);


            // Start closes the page without starting a test.
            if (gamepad.StartSingle)
            {
                closeUI = true;
            }

            if (gamepad.ASingle)
            {
                // Entries 1 and 2 both run batch 1 and differ only in firstMultiplayer, matching
                // the "(1st)" and "(2nd)" labels drawn for them.
                switch (settingsIndex)
                {
                    case 0:
                        test.currentBatch = 0;
                        StartTest();
                        break;
                    case 1:
                        test.firstMultiplayer = true;
                        test.currentBatch = 1;
                        StartTest();
                        break;
                    case 2:
                        test.firstMultiplayer = false;
                        test.currentBatch = 1;
                        StartTest();
                        break;
                    case 3:
                        test.currentBatch = 2;
                        StartTest();
                        break;
                    case 4:
                        test.currentBatch = 3;
                        StartTest();
                        break;
                    case 5:
                        inviteSwitchPossible = true;
                        break;
                    default:
                        break;
                }
            }
        }

        private void StartTest()
        {
            // The two flags are set before ResetTest, and the run is marked unfinished, rewound to
            // case 0 and activated only after it; then the page closes.
            test.keepFlagsOnce = true;
            test.triggerResetMenuPointers = true;
            test.ResetTest();
            test.batchFinished = false;
            test.testCase = 0;
            test.testActive = true;
            closeUI = true;
        }

        public override void Draw()
        {
            device.Clear(Color.DarkOliveGreen);
            DrawMainBackground();

            DrawSelect();

            int xMenu = 150;

            spriteBatch.DrawString(spriteFont, "Test", new Vector2(10f, 10f), Color.White);
            spriteBatch.DrawString(spriteFont, "Start singleplayer test", new Vector2(xMenu, mainMenuYs[1]), Color.White);
            spriteBatch.DrawString(spriteFont, "Start multiplayer test (1st)", new Vector2(xMenu, mainMenuYs[2]), Color.White);
            spriteBatch.DrawString(spriteFont, "Start multiplayer test (2nd)", new Vector2(xMenu, mainMenuYs[3]), Color.White);
            spriteBatch.DrawString(spriteFont, "Start physics test (static object)", new Vector2(xMenu, mainMenuYs[4]), Color.White);
            spriteBatch.DrawString(spriteFont, "Start physics test (A to A)", new Vector2(xMenu, mainMenuYs[5]), Color.White);

            spriteBatch.DrawString(spriteFont, "ready for Invitation", new Vector2(xMenu, mainMenuYs[6]), Color.White);

            // Entry i is drawn at mainMenuYs[i + 1], so the arrow uses settingsIndex + 1. For
            // example, index 0 puts it at mainMenuYs[1] + 4, 35 pixels left of "Start singleplayer
            // test".
            Rectangle arrowSingle = new Rectangle(xMenu - 35, mainMenuYs[settingsIndex + 1] + 4, 30, 30);
            spriteBatch.Draw(texture, arrowSingle, ReplayArrowGreen, Color.White);
        }
    }
}
