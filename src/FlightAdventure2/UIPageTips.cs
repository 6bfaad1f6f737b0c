/*
 * Shows one gameplay tip at a time and cycles through the tips with the A button. Update only
 * handles buttons: Start sets the exit flag, B requests the instructions/options menu, and A
 * advances a tip counter, wraps it to zero, and asks for a redraw. Draw clears the screen, paints
 * the background and a next-and-back strip, and then picks the tip text with a switch on the
 * counter. The counter is a private field that only the A handler changes, so coming back to this
 * page shows the tip last seen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace FlightAdventure2
{
    public class UIPageTips : UIPage
    {
        public int settingsMenuSelectionIndex = 0;
        /// <summary>
        /// Index of the tip that Draw shows, kept in the range 0 to maxTips-1 by the wrap in
        /// Update.
        /// </summary>
        private int currentTip = 0;
        /// <summary>
        /// Must equal the number of cases in Draw's switch, which runs 0 to 7. A larger value would
        /// produce counter values that draw no tip text, and a smaller one would never reach the
        /// last tips.
        /// </summary>
        private int maxTips = 8;

        public override void Update(GameTime gameTime, FAGamePadState gamepad,
                                     UIPageContainer pageContainer)
        {
            base.Update(gameTime, gamepad, pageContainer);

            // Cancel
            if (gamepad.StartSingle)
            {
                exitMenus = true;
            }
            if (gamepad.BSingle) // OR
            {
                nextUIPage = pageContainer.UIPageInstructionsOptionsMenu;
                nextPageRequest = true;
                turnLeft = false;
            }
            if (gamepad.ASingle) // OR
            {
                // redrawRequired is raised only here, because the tip text changes only when the
                // counter moves.
                redrawRequired = true;
                currentTip++;
                // Wraps after the last tip. With maxTips at 8, pressing A on tip 7 makes the
                // counter 8, which fails the check and resets it to 0.
                if (!(currentTip < maxTips))
                {
                    currentTip = 0;
                }
            }
        }

        public override void Draw()
        {
            device.Clear(Color.DarkOliveGreen);
            DrawMainBackground();
            // The next-and-back strip matches this page's buttons, where A advances to the next
            // tip instead of selecting an entry.
            DrawNextAndBack();


            // Draw name of menu
            spriteBatch.DrawString(spriteFont, "Tips + Hints", new Vector2(10, 10), Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0.5f);

            // Write menu selection list
            int mx = 20;
            // Each tip's lines start at the mainMenuYs[3] row and step 35 pixels down at scale
            // 0.9, with two or three lines per tip. There is no default case, so a counter outside
            // 0 to 7 draws only the title and the background.
            switch (currentTip) 
            {
                case 0:
                    spriteBatch.DrawString(spriteFont, "Try turning \"Free Flight Speed Damage\"", new Vector2(mx, mainMenuYs[3]), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);
                    spriteBatch.DrawString(spriteFont, "OFF for more aerobatics fun in free flight.", new Vector2(mx, mainMenuYs[3] + 35), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);            
                    spriteBatch.DrawString(spriteFont, "(In a race, it is always on.)", new Vector2(mx, mainMenuYs[3] + 70), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);            
                    break;
                case 1:
                    spriteBatch.DrawString(spriteFont, "Change the size of your instruments to make", new Vector2(mx, mainMenuYs[3]), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);
                    spriteBatch.DrawString(spriteFont, "them larger for better readability or to hide", new Vector2(mx, mainMenuYs[3] + 35), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);            
                    spriteBatch.DrawString(spriteFont, "them completely.", new Vector2(mx, mainMenuYs[3] + 70), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);            
                    break;
                case 2:
                    spriteBatch.DrawString(spriteFont, "Try turning \"Show instructions on screen\"", new Vector2(mx, mainMenuYs[3]), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);
                    spriteBatch.DrawString(spriteFont, "OFF for a clear simulation screen.", new Vector2(mx, mainMenuYs[3] + 35), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);            
                    break;
                case 3:
                    spriteBatch.DrawString(spriteFont, "Watch your smoke trail with a very distant", new Vector2(mx, mainMenuYs[3]), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);
                    spriteBatch.DrawString(spriteFont, "camera to enjoy a 3D look of your flight", new Vector2(mx, mainMenuYs[3] + 35), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);            
                    spriteBatch.DrawString(spriteFont, "path. How low can you go in this mode?", new Vector2(mx, mainMenuYs[3] + 70), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);            
                    break;
                case 4:
                    spriteBatch.DrawString(spriteFont, "Try turning \"Controller Rumble\" ON", new Vector2(mx, mainMenuYs[3]), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);
                    spriteBatch.DrawString(spriteFont, "to \"feel\" the quality of your landings.", new Vector2(mx, mainMenuYs[3] + 35), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);            
                    break;
                case 5:
                    spriteBatch.DrawString(spriteFont, "Stream your own music from the console or a", new Vector2(mx, mainMenuYs[3]), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);
                    spriteBatch.DrawString(spriteFont, "connected computer for an even more ", new Vector2(mx, mainMenuYs[3] + 35), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);            
                    spriteBatch.DrawString(spriteFont, "enjoyable flight.", new Vector2(mx, mainMenuYs[3] + 70), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);            
                    break;
                case 6:
                    spriteBatch.DrawString(spriteFont, "Try turning \"Swap POWER and TRIM\" ON", new Vector2(mx, mainMenuYs[3]), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);
                    spriteBatch.DrawString(spriteFont, "to control power with the bumpers. This", new Vector2(mx, mainMenuYs[3] + 35), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);            
                    spriteBatch.DrawString(spriteFont, "could be your advantage in a race.", new Vector2(mx, mainMenuYs[3] + 70), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);            
                    break;
                case 7:
                    spriteBatch.DrawString(spriteFont, "Don't try to fly a race with full speed at", new Vector2(mx, mainMenuYs[3]), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);
                    spriteBatch.DrawString(spriteFont, "the beginning. Try a 1/2 or 3/4 power", new Vector2(mx, mainMenuYs[3] + 35), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);            
                    spriteBatch.DrawString(spriteFont, "setting first to improve your performance.", new Vector2(mx, mainMenuYs[3] + 70), Color.White, 0, Vector2.Zero, .9f, SpriteEffects.None, 0);            
                    break;
            }
        }
    }
}
