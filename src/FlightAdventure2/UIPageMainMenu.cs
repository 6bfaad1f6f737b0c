/*
 * Main menu with three entries (racing, multiplayer, instructions/options) that switches to
 * another page of the container when one is chosen. Update moves the selection with up and down,
 * leaves the menus on Start or B, and opens the testing page on X only while testingEnabled is
 * set. On A, Update prepares the chosen target page before requesting the switch. Each update also
 * advances a sine-based blink value that Draw uses to tint the frame around the selected entry.
 * Draw renders three texture panels with frames and labels, choosing the tints by a switch on the
 * selection index.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FlightAdventure2
{
    public class UIPageMainMenu : UIPage
    {
        public int settingsMenuSelectionIndex = 0;
        /// <summary>
        /// Three entries; Draw has one case for each index and a fallback for any other value.
        /// </summary>
        private int settingsMenuEntries = 3;
        /// <summary>
        /// Angle in degrees, stepped by 10 per update and reset to 0 at 360, so one blink cycle
        /// lasts 36 updates.
        /// </summary>
        private int colorBlinkGrad = 0;
        /// <summary>
        /// Brightness factor between about 0.506 and 0.994, recomputed from colorBlinkGrad at the
        /// end of every Update.
        /// </summary>
        private float colorBlink = 0;
        public Racing race;
        /// <summary>
        /// Handed to race.PrepareForLoadingRaceInfo when racing is chosen.
        /// </summary>
        public GuideInteraction guideObject;

        public override void Update(GameTime gameTime, FAGamePadState gamepad, UIPageContainer pageContainer)
        {
            base.Update(gameTime, gamepad, pageContainer);

            if (gamepad.downSingle) settingsMenuSelectionIndex = NextOption(true, settingsMenuSelectionIndex, settingsMenuEntries);
            if (gamepad.upSingle) settingsMenuSelectionIndex = NextOption(false, settingsMenuSelectionIndex, settingsMenuEntries);
            if (gamepad.StartSingle)
            {
                exitMenus = true;
            }
            if (gamepad.BSingle)
            {
                exitMenus = true;  // resume game
            }
            // X leads to the testing page only while testingEnabled is true; otherwise the press
            // does nothing here.
            if (gamepad.XSingle && testingEnabled)
            {
                nextUIPage = pageContainer.UIPageTesting;
                nextPageRequest = true;
                turnLeft = true;
            }
            if (gamepad.ASingle)
            {
                switch (settingsMenuSelectionIndex)
                {
                    case 0:  // Racing
                        // Race info loading is prepared with the guide object before the racing
                        // page is opened.
                        race.PrepareForLoadingRaceInfo(guideObject);
                        pageContainer.UIPageRacingMenu.InitVariables();  // important to prevent data from previous race to be shown in new menu
                        pageContainer.UIPageRacingMenu.acceptedOnlineRace = false;
                        nextUIPage = pageContainer.UIPageRacingMenu;
                        nextPageRequest = true;
                        turnLeft = true;
                        break;
                    case 1:  // Multiplayer
                        nextUIPage = pageContainer.UIPageMultiplayer;
                        // Sets the multiplayer page to its Menu state before switching, so it
                        // opens there whatever state it was left in.
                        pageContainer.UIPageMultiplayer.state = UIPageMultiplayer.UIState.Menu;
                        nextPageRequest = true;
                        turnLeft = true;
                        break;
                    case 2:  // Instructions / Options
                        nextUIPage = pageContainer.UIPageInstructionsOptionsMenu;
                        nextPageRequest = true;
                        turnLeft = true;
                        break;
                }
            }
            // Requested on every update because the blink tint changes each frame.
            redrawRequired = true;
            colorBlinkGrad += 10;
            if (colorBlinkGrad >= 360) colorBlinkGrad = 0;
            // The sine is scaled by 1/4.1 and lifted by 0.75. At 0° this gives 0.75, at 90° it
            // gives 1/4.1 + 0.75 ≈ 0.994, and at 270° it gives ≈ 0.506, which keeps the tint
            // inside the 0..1 color range.
            colorBlink = Convert.ToSingle(Math.Sin(MathHelper.ToRadians(colorBlinkGrad))) / 4.1f + 0.75f;
        }

        public override void Draw()
        {
            // Panel layout: the first panel's top is at y 6, each following panel is 154 pixels
            // lower, and all are drawn at 90 percent size.
            int startY = 6;
            int OptionDistance = 154;
            float renderScale = 0.9f;
            
            // Cleared to transparent before the special background is drawn over it.
            device.Clear(Color.Transparent);
            // fadeOut tints the frames of unselected entries and fontColor tints their labels.
            // Highlight scales red and blue below green by the blink factor: 0.994 gives (0.795,
            // 0.994, 0.696).
            Color fadeOut = new Color(64, 80, 56);
            Color fontColor = new Color(80, 80, 80);
            Color highlight = new Color(colorBlink * 0.8f, colorBlink, colorBlink * 0.7f, 1);
            DrawSpecialMainMenuBackground();
            DrawSelectAndBack();

            // Each case draws the same three panels and three frames, changing only which panel is
            // tinted white and which frame gets highlight. The other panels get gray and the other
            // frames get fadeOut.
            switch (settingsMenuSelectionIndex)
            {
                case 0:  // racing
                    spriteBatch.Draw(texture, new Vector2(105, startY), new Rectangle(0, 1032, 518, 156), Color.White, 0f, new Vector2(0, 0), renderScale, SpriteEffects.None, 0.5f);
                    spriteBatch.Draw(texture, new Vector2(105, startY + OptionDistance), new Rectangle(520, 1032, 518, 156), Color.Gray, 0f, new Vector2(0, 0), renderScale, SpriteEffects.None, 0.5f);
                    // The third panel's source is 156 by 518 and is rotated by -90°, which with a
                    // top-left origin swings the image upward. Adding Convert.ToInt32(156 * 0.9) =
                    // 140 to y puts its top back at 6 + 308 = 314, in line with the spacing of the
                    // other panels.
                    spriteBatch.Draw(texture, new Vector2(105, startY + (OptionDistance * 2) + Convert.ToInt32(156 * renderScale)), new Rectangle(1042, 535, 156, 518), Color.Gray, MathHelper.ToRadians(-90f), new Vector2(0, 0), renderScale, SpriteEffects.None, 0.5f);

                    // Frames use a 165 by 531 source, rotated the same way, at x 100 and 5 pixels
                    // below the panel offset. For the first entry the frame spans y from about 2.5
                    // to 151 and x from 100 to 578, a few pixels beyond the panel's 6 to 146 and
                    // 105 to 571.
                    spriteBatch.Draw(texture, new Vector2(100, 5 + startY + Convert.ToInt32(156 * renderScale)), new Rectangle(1027, 0, 165, 531), highlight, MathHelper.ToRadians(-90f), new Vector2(0, 0), renderScale, SpriteEffects.None, 0.2f);
                    spriteBatch.Draw(texture, new Vector2(100, 5 + startY + OptionDistance + Convert.ToInt32(156 * renderScale)), new Rectangle(1027, 0, 165, 531), fadeOut, MathHelper.ToRadians(-90f), new Vector2(0, 0), renderScale, SpriteEffects.None, 0.2f);
                    spriteBatch.Draw(texture, new Vector2(100, 5 + startY + (OptionDistance * 2) + Convert.ToInt32(156 * renderScale)), new Rectangle(1027, 0, 165, 531), fadeOut, MathHelper.ToRadians(-90f), new Vector2(0, 0), renderScale, SpriteEffects.None, 0.2f);

                    // The selected label is drawn twice: light gray at depth 0, and black 2 pixels
                    // right and down at depth 0.1 as its shadow.
                    spriteBatch.DrawString(spriteFont, "Racing", new Vector2(120, 15), new Color(230, 230, 230), 0f, Vector2.Zero, 1, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(spriteFont, "Racing", new Vector2(122, 17), Color.Black, 0f, Vector2.Zero, 1, SpriteEffects.None, 0.1f);
                    spriteBatch.DrawString(spriteFont, "Multiplayer", new Vector2(120, 170), fontColor, 0f, Vector2.Zero, 1, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(spriteFont, "Instructions / Options", new Vector2(120, 325), fontColor, 0f, Vector2.Zero, 1, SpriteEffects.None, 0f);
                    break;
                case 1:  // multiplayer
                    spriteBatch.Draw(texture, new Vector2(105, startY), new Rectangle(0, 1032, 518, 156), Color.Gray, 0f, new Vector2(0, 0), renderScale, SpriteEffects.None, 0.5f);
                    spriteBatch.Draw(texture, new Vector2(105, startY + OptionDistance), new Rectangle(520, 1032, 518, 156), Color.White, 0f, new Vector2(0, 0), renderScale, SpriteEffects.None, 0.5f);
                    spriteBatch.Draw(texture, new Vector2(105, startY + (OptionDistance * 2) + Convert.ToInt32(156 * renderScale)), new Rectangle(1042, 535, 156, 518), Color.Gray, MathHelper.ToRadians(-90f), new Vector2(0, 0), renderScale, SpriteEffects.None, 0.5f);

                    // Same geometry as case 0, with the highlighted frame now the one at startY +
                    // OptionDistance and the racing frame faded.
                    spriteBatch.Draw(texture, new Vector2(100, 5 + startY + OptionDistance + Convert.ToInt32(156 * renderScale)), new Rectangle(1027, 0, 165, 531), highlight, MathHelper.ToRadians(-90f), new Vector2(0, 0), renderScale, SpriteEffects.None, 0.2f);
                    spriteBatch.Draw(texture, new Vector2(100, 5 + startY + Convert.ToInt32(156 * renderScale)), new Rectangle(1027, 0, 165, 531), fadeOut, MathHelper.ToRadians(-90f), new Vector2(0, 0), renderScale, SpriteEffects.None, 0.2f);
                    spriteBatch.Draw(texture, new Vector2(100, 5 + startY + (OptionDistance * 2) + Convert.ToInt32(156 * renderScale)), new Rectangle(1027, 0, 165, 531), fadeOut, MathHelper.ToRadians(-90f), new Vector2(0, 0), renderScale, SpriteEffects.None, 0.2f);

                    spriteBatch.DrawString(spriteFont, "Racing", new Vector2(120, 15), fontColor, 0f, Vector2.Zero, 1, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(spriteFont, "Multiplayer", new Vector2(120, 170), Color.White, 0f, Vector2.Zero, 1, SpriteEffects.None, 0f);
                     spriteBatch.DrawString(spriteFont, "Multiplayer", new Vector2(122,172), Color.Black, 0f, Vector2.Zero, 1, SpriteEffects.None, 0.1f);
                    spriteBatch.DrawString(spriteFont, "Instructions / Options", new Vector2(120, 325), fontColor, 0f, Vector2.Zero, 1, SpriteEffects.None, 0f);
                    break;
                case 2:  // instructions / Options
                    spriteBatch.Draw(texture, new Vector2(105, startY), new Rectangle(0, 1032, 518, 156), Color.Gray, 0f, new Vector2(0, 0), renderScale, SpriteEffects.None, 0.5f);
                    spriteBatch.Draw(texture, new Vector2(105, startY + OptionDistance), new Rectangle(520, 1032, 518, 156), Color.Gray, 0f, new Vector2(0, 0), renderScale, SpriteEffects.None, 0.5f);
                    spriteBatch.Draw(texture, new Vector2(105, startY + (OptionDistance * 2) + Convert.ToInt32(156 * renderScale)), new Rectangle(1042, 535, 156, 518), Color.White, MathHelper.ToRadians(-90f), new Vector2(0, 0), renderScale, SpriteEffects.None, 0.5f);

                    // Same geometry again, with the highlighted frame on the third entry at startY
                    // + 2 * OptionDistance.
                    spriteBatch.Draw(texture, new Vector2(100, 5 + startY + (OptionDistance * 2) + Convert.ToInt32(156 * renderScale)), new Rectangle(1027, 0, 165, 531), highlight, MathHelper.ToRadians(-90f), new Vector2(0, 0), renderScale, SpriteEffects.None, 0.2f);
                    spriteBatch.Draw(texture, new Vector2(100, 5 + startY + Convert.ToInt32(156 * renderScale)), new Rectangle(1027, 0, 165, 531), fadeOut, MathHelper.ToRadians(-90f), new Vector2(0, 0), renderScale, SpriteEffects.None, 0.2f);
                    spriteBatch.Draw(texture, new Vector2(100, 5 + startY + OptionDistance + Convert.ToInt32(156 * renderScale)), new Rectangle(1027, 0, 165, 531), fadeOut, MathHelper.ToRadians(-90f), new Vector2(0, 0), renderScale, SpriteEffects.None, 0.2f);

                    spriteBatch.DrawString(spriteFont, "Racing", new Vector2(120, 15), fontColor, 0f, Vector2.Zero, 1, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(spriteFont, "Multiplayer", new Vector2(120, 170), fontColor, 0f, Vector2.Zero, 1, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(spriteFont, "Instructions / Options", new Vector2(120, 325), Color.White, 0f, Vector2.Zero, 1, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(spriteFont, "Instructions / Options", new Vector2(122, 327), Color.Black, 0f, Vector2.Zero, 1, SpriteEffects.None, 0.1f);
                    break;
                default:
                    // Reached only when settingsMenuSelectionIndex is outside 0..2; no panels or
                    // entry labels are drawn then.
                    spriteBatch.DrawString(spriteFont, "Menu Draw Error", new Vector2(120, 15), Color.White, 0f, Vector2.Zero, 1, SpriteEffects.None, 0f);
                    break;
            }
        }
    }
}
