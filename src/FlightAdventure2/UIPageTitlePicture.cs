/*
 * Title screen page with no input handling beyond the base flag reset; it draws a 1280x720 region
 * of the texture scaled to 889x500.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace FlightAdventure2
{
    public class UIPageTitlePicture: UIPage
    {
      
        public override void Update(GameTime gameTime, FAGamePadState gamepad, UIPageContainer pageContainer)
        {
            base.Update(gameTime, gamepad, pageContainer);
        }

        public override void Draw()
        {

            // 889x500 keeps the 16:9 ratio of the 1280x720 source.
            spriteBatch.Draw(texture, new Rectangle(0, 0, 889 , 500), new Rectangle(0, 0, 1280, 720), Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 1f);

        }
    }
}
