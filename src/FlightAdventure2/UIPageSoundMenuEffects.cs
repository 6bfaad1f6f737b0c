/*
 * Slider page for the sound-effects volume. Holding D-pad left or right moves settings.volumeFX by
 * 0.02 on each Update, clamped to the range 0 to 1. Each change is pushed at double strength to
 * both the effects audio and the aircraft's outside sound. Start closes the menus and A returns to
 * the sound menu. Draw shows the value as a 600-pixel bar with a green filled part, a grey rest
 * and a pointer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FlightAdventure2
{
    public class UIPageSoundMenuEffects : UIPage
    {
        public UserSettings settings; 
        public VDAudioFX audioFX;
        public VDAudioAircraft audioAircraft;

        /// <summary>
        /// Set by the sound menu when this page opens; it is not read in this page.
        /// </summary>
        public float previousValue;

        public override void Update(GameTime gameTime, FAGamePadState gamepad, UIPageContainer pageContainer)
        {
            base.Update(gameTime, gamepad, pageContainer);

            // This reads the raw pressed state, not a single press, so holding the D-pad keeps
            // stepping every frame. Going from 0 to 1 takes 50 steps.
            if (gamepad.State.DPad.Left == ButtonState.Pressed)
            {
                // Float steps of 0.02 may not land exactly on 0 or 1, so the value is clamped
                // after each step.
                settings.volumeFX -= 0.02f;
                if (settings.volumeFX < 0.0f)
                    settings.volumeFX = 0.0f;

                // The audio objects get twice the slider value, so a full slider of 1.0 sets them
                // to 2.0.
                audioFX.Volume = settings.volumeFX * (2.0f);
                audioAircraft.VolumeOutside = settings.volumeFX * (2.0f);

                redrawRequired = true;
            }

            if (gamepad.State.DPad.Right == ButtonState.Pressed)
            {
                settings.volumeFX += 0.02f;
                if (settings.volumeFX > 1.0f)
                    settings.volumeFX = 1.0f;
                redrawRequired = true;

                audioFX.Volume = settings.volumeFX * (2.0f);
                audioAircraft.VolumeOutside = settings.volumeFX * (2.0f);
            }

            if (gamepad.StartSingle)
            {
                // Start closes the menus entirely. A, below, steps back to the sound menu only.
                closeUI = true;
            }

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

            spriteBatch.DrawString(spriteFont, "Effects Volume", new Vector2(39, 248), Color.White);

            // Example: a volume of 0.5 gives 300 px. Green covers x 39 to 339, grey covers the
            // remaining 300 px, and the pointer is drawn at x 337.
            int width = Convert.ToInt32(600.0f * settings.volumeFX);
            // Each segment is skipped at its own end of the range, so no zero-width rectangle is
            // drawn at 0 or 1.
            if (settings.volumeFX > 0.0f)
                spriteBatch.Draw(
                    texture,
                    new Rectangle(39, 294, width, 30),
                    UIPage.ReplayRegionGreen,
                    Color.White,
                    0,
                    new Vector2(0, 0),
                    SpriteEffects.None,
                    0.5f);

            if(settings.volumeFX < 1.0f)
                spriteBatch.Draw(
                    texture,
                    new Rectangle(39 + width, 294, 600 - width, 30),
                    UIPage.ReplayRegionGrey,
                    Color.White,
                    0,
                    new Vector2(0, 0),
                    SpriteEffects.None,
                    0.5f);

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
