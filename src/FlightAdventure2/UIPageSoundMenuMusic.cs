/*
 * Slider page for the music volume. Holding D-pad left or right moves settings.volumeMusic by 0.02
 * per Update, clamped to the range 0 to 1. The music player's volume is set to twice that value.
 * Start closes the menus and A returns to the sound menu. Draw shows the value as a 600-pixel
 * green and grey bar with a pointer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FlightAdventure2
{
    public class UIPageSoundMenuMusic : UIPage
    {
        public UserSettings settings;
        public VDAudioMusic music;

        public override void Update(GameTime gameTime, FAGamePadState gamepad, UIPageContainer pageContainer)
        {
            base.Update(gameTime, gamepad, pageContainer);

            // This uses the held state rather than a single press, so the value keeps changing
            // every frame while the D-pad is held.
            if (gamepad.State.DPad.Left == ButtonState.Pressed)
            {
                settings.volumeMusic -= 0.02f;
                if (settings.volumeMusic < 0.0f)
                    settings.volumeMusic = 0.0f;

                // A slider of 1.0 gives a player volume of 2.0, and 0.5 gives 1.0.
                music.Volume = settings.volumeMusic * (2.0f);

                redrawRequired = true;
            }

            if (gamepad.State.DPad.Right == ButtonState.Pressed)
            {
                settings.volumeMusic += 0.02f;
                if (settings.volumeMusic > 1.0f)
                    settings.volumeMusic = 1.0f;

                music.Volume = settings.volumeMusic * (2.0f);

                redrawRequired = true;
            }

            if (gamepad.StartSingle)
            {
                closeUI = true;
            }
            // A goes back to the sound menu with turnLeft false, the direction used for stepping
            // out of a sub-page.
            if (gamepad.ASingle)
            {
                nextUIPage = pageContainer.UIPageSoundMenu;
                nextPageRequest = true;
                turnLeft = false;
            }
        }

        public override void Draw()
        {
            device.Clear(Color.DarkOliveGreen);

            DrawMainBackground();

            DrawSet();

            spriteBatch.DrawString(spriteFont, "Music Volume", new Vector2(39, 248), Color.White);

            // Example: a volume of 0.25 gives 150 px, so green spans x 39 to 189 and grey fills
            // the remaining 450 px.
            int width = Convert.ToInt32(600.0f * settings.volumeMusic);

            if(settings.volumeMusic > 0.0f)
                spriteBatch.Draw(
                    texture,
                    new Rectangle(39, 294, width, 30),
                    UIPage.ReplayRegionGreen,
                    Color.White,
                    0,
                    new Vector2(0, 0),
                    SpriteEffects.None,
                    0.5f);

            if (settings.volumeMusic < 1.0f)
                spriteBatch.Draw(
                    texture,
                    new Rectangle(39 + width, 294, 600 - width, 30),
                    UIPage.ReplayRegionGrey,
                    Color.White,
                    0,
                    new Vector2(0, 0),
                    SpriteEffects.None,
                    0.5f);

            // The pointer is drawn 2 px left of the boundary between green and grey, and 6 px
            // above the bar's top at y 294.
            spriteBatch.Draw(
                    texture,
                    new Rectangle(39 + width - 2, 288, UIPage.ReplayRegionPointer.Width, UIPage.ReplayRegionPointer.Height),
                    UIPage.ReplayRegionPointer,
                    Color.White,
                    0,
                    new Vector2(0, 0),
                    SpriteEffects.None,
                    0.0f);
        }
    }
}
