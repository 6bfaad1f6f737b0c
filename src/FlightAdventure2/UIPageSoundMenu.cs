/*
 * Sound settings menu with three rows: effects volume, music volume and music title. Up and down
 * move the selection through NextOption using the row count. A opens the effects or music volume
 * page, or cycles to the next music title and plays it right away. B goes back to the options menu
 * and Start leaves the menus entirely. Draw lists the rows and places a green arrow beside the
 * selected one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace FlightAdventure2
{
    public class UIPageSoundMenu : UIPage
    {
        public UserSettings settings;
        public VDAudioMusic audioMusic;

        public int settingsMenuSoundSectionIndex = 0;
        /// <summary>
        /// Must match the three cases of the A switch and the three rows drawn in Draw.
        /// </summary>
        private int settingsMenuSoundSectionEntries = 3;

        public override void Update(GameTime gameTime, FAGamePadState gamepad, UIPageContainer pageContainer)
        {
            base.Update(gameTime, gamepad, pageContainer);

            // user input
            if (gamepad.downSingle)
                settingsMenuSoundSectionIndex = NextOption(true, settingsMenuSoundSectionIndex, settingsMenuSoundSectionEntries);

            // user input
            if (gamepad.upSingle)
                settingsMenuSoundSectionIndex = NextOption(false, settingsMenuSoundSectionIndex, settingsMenuSoundSectionEntries);

            // user input
            if (gamepad.StartSingle)
            {
                // Start leaves the whole menu stack instead of stepping back one page.
                exitMenus = true;
            }

            // user input
            if (gamepad.BSingle)
            {
                // turnLeft is false when stepping back out and true when going deeper into a sound
                // sub-page.
                nextUIPage = pageContainer.UIPageOptionsMenu;
                nextPageRequest = true;
                turnLeft = false;
            }

            // user input
            if (gamepad.ASingle)
            {
                switch (settingsMenuSoundSectionIndex)
                {
                    case 0:
                        nextUIPage = pageContainer.UIPageSoundMenuEffects;
                        // Stores the effects volume on the effects page as it stands when that
                        // page is entered.
                        pageContainer.UIPageSoundMenuEffects.previousValue = settings.volumeFX;
                        nextPageRequest = true;
                        turnLeft = true;
                        break;

                    case 1:
                        nextUIPage = pageContainer.UIPageSoundMenuMusic;
                        nextPageRequest = true;
                        turnLeft = true;
                        break;

                    case 2:
                        // The title is advanced first, and the inner switch then plays the track
                        // for the new title. Off, or any unlisted value, stops the music.
                        settings.SetNextMusicTitle();

                        switch (settings.music)
                        {
                            case musicTitles.Track1:
                                audioMusic.PlayMusic(VDAudioMusic.MusicTitle.Victory);
                                break;

                            case musicTitles.Track2:
                                audioMusic.PlayMusic(VDAudioMusic.MusicTitle.TrailerShort);
                                break;

                            case musicTitles.Off:
                            default:
                                audioMusic.StopMusic();
                                break;
                        }

                        // This redraw is needed so that the "Music:" row shows the newly chosen
                        // title.
                        redrawRequired = true;
                        
                        break;
                }
            }

        }

        public override void Draw()
        {
            device.Clear(Color.DarkOliveGreen);

            DrawMainBackground();

            DrawSelectAndBack();

            spriteBatch.DrawString(spriteFont, "Sound Menu", new Vector2(10.0f, 10.0f), Color.White, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.5f);

            int d = 200;

            spriteBatch.DrawString(spriteFont, "Set Effects Volume", new Vector2(d, UIPage.mainMenuYs[1]), Color.White);

            spriteBatch.DrawString(spriteFont, "Set Music Volume", new Vector2(d, UIPage.mainMenuYs[2]), Color.White);

            spriteBatch.DrawString(spriteFont, "Music:" + settings.GetMusicTitle(), new Vector2(d, UIPage.mainMenuYs[3]), Color.White);

            // The selected index maps to the row below it: index 0 draws the arrow on
            // mainMenuYs[1]. The arrow sits 4 px lower and 35 px left of the text column.
            Rectangle pos = new Rectangle(d - 35, UIPage.mainMenuYs[settingsMenuSoundSectionIndex + 1] + 4, 30, 30);

            spriteBatch.Draw(
                texture,
                pos,
                UIPage.ReplayArrowGreen,
                Color.White,
                0,
                new Vector2(0, 0),
                SpriteEffects.None,
                0.0f);
        }
    }

}
