/*
 * Adjusts UserSettings.planeVisibility, a value kept between 0 and 1, with the held D-pad and
 * shows it as a 600-pixel bar. Each Update with left or right held moves the value by 0.02 and
 * clamps it. A returns to the aircraft page and Start closes the menus.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;


namespace FlightAdventure2
{
    public class UIPageAircraftMenuVisibility : UIPage
    {
        public UserSettings settings;
        public AircraftObject aircraft;

        public override void Update(GameTime gameTime, FAGamePadState gamepad, UIPageContainer pageContainer)
        {
            base.Update(gameTime, gamepad, pageContainer);
            // Held, not single-press. At 0.02 per Update it takes 50 updates to go from 1 to 0.
            if (gamepad.State.DPad.Left == ButtonState.Pressed)
            {
                settings.planeVisibility -= 0.02f;
                if (settings.planeVisibility < 0)
                {
                    settings.planeVisibility = 0;
                }
                redrawRequired = true;
            }
            if (gamepad.State.DPad.Right == ButtonState.Pressed)
            {
                settings.planeVisibility += 0.02f;
                if (settings.planeVisibility > 1)
                {
                    settings.planeVisibility = 1;
                }
                redrawRequired = true;
            }
            //--- Start:
            if (gamepad.StartSingle)
            {
                exitMenus = true;
            }
 
            //--- A:
            if (gamepad.ASingle)
            {
                nextUIPage = pageContainer.UIPageAircraft;
                nextPageRequest = true;
                turnLeft = false;
            }
        }

        public override void Draw()
        {
            device.Clear(Color.Transparent);
            DrawSet();
            spriteBatch.DrawString(spriteFont, "Aircraft Visibility", new Vector2(39, 248),
                Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 0);
            // Convert.ToInt32 rounds to the nearest whole pixel. At 0.5 the green part covers x =
            // 39 to 339 and the grey part fills the remaining 300 pixels.
            int barWidth = System.Convert.ToInt32(600 * settings.planeVisibility);
            // At 0 or at 1, one of the two parts would have zero width, so these checks draw only
            // the part that is needed.
            if (settings.planeVisibility > 0)
            {
                spriteBatch.Draw(texture, new Rectangle(39, 294, barWidth, 30),
                         ReplayRegionGreen, Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0.5f);
            }
            if (settings.planeVisibility < 1)
            {
                spriteBatch.Draw(texture, new Rectangle(39 + barWidth, 294, 600-barWidth, 30),
                         ReplayRegionGrey, Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0.5f);
            }
            // The pointer is offset 2 pixels left of the point where green meets grey and drawn at
            // its source size.
            spriteBatch.Draw(texture, new Rectangle(39 + barWidth - 2, 288, ReplayRegionPointer.Width, ReplayRegionPointer.Height),
                     ReplayRegionPointer, Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0);
        }
    }
}
