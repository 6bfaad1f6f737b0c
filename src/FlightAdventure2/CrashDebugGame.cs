using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

namespace FlightAdventure2
{
    /// <summary>
    /// A stand-alone Game that runs in place of the normal game after an unhandled exception. It
    /// shows the message and stack trace until Back is pressed on pad one.
    /// </summary>
    public class CrashDebugGame : Game
    {
        SpriteBatch spriteBatch;
        SpriteFont font;
        // This Hold the Exception that crashed the game
        readonly Exception exception;

        public CrashDebugGame(Exception exception)
        {
            // The manager registers itself with this Game when constructed, so a local variable is
            // enough to keep it.
            GraphicsDeviceManager graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;

            Content.RootDirectory = "Content";
            this.exception = exception;
        }

        protected override void LoadContent()
        {
            //Load the Font
            font = Content.Load<SpriteFont>("ScreenFont");
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }
        protected override void Update(GameTime gameTime)
        {
            // Only the Back button on gamepad one closes this screen. The keyboard is not checked.
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                Exit();
            base.Update(gameTime);
        }
        protected override void Draw(GameTime gameTime)
        {
            // Lines are wrapped at a fixed 120 characters, not by measured pixel width.
            int maxcharlength = 120;
            int Y = 100;
            //Clear Screen in Black
            GraphicsDevice.Clear(Color.Black);
            //Start Drawing Text
            spriteBatch.Begin();
            //Output some User Error Text
            spriteBatch.DrawString(font,  "Oups - That shouldn't have happened. We are very sorry, but you found a problem in Flight Adventure 2 (V2.1).", new Vector2(100f, Convert.ToSingle(Y)), Color.White);
            Y = Y + 30;
            spriteBatch.DrawString(font, "PLEASE help us making Flight Adventure 2 better.", new Vector2(100f, Convert.ToSingle(Y)), Color.White);
            Y = Y + 20;
            spriteBatch.DrawString(font, "Send the text below (or just take a readable picture of your screen and send that) to:", new Vector2(100f, Convert.ToSingle(Y)), Color.White);
            Y = Y + 20;
            spriteBatch.DrawString(font, "contact@flight-support.example", new Vector2(100f, Convert.ToSingle(Y)), Color.White);
            Y = Y + 30;
            spriteBatch.DrawString(font, "Thank you so much!! Press Back to Exit", new Vector2(100f, Convert.ToSingle(Y)), Color.White);
            Y = Y + 30;
            //Output the Exception Title and Exception Message
            string Exception = string.Format("Exception: {0}",exception.Message);

            int exceptlen=Exception.Length;
            // A 250-character message gives 3 parts of 120, 120 and 10 characters. At exactly 240
            // the third part has length 0 and draws an empty line.
            int part_max = exceptlen / maxcharlength + 1;
            int charlength=maxcharlength;
            for (int i = 0; i < part_max; i++)
            {
                if (i == part_max - 1) //last one (not complete charlength)
                {
                    charlength = exceptlen % maxcharlength;
                }
                else // others with full charlength
                {
                    charlength = maxcharlength;
                }
                spriteBatch.DrawString(font, Exception.Substring(i * maxcharlength, charlength), new Vector2(100f, Convert.ToSingle(Y)), Color.White);
                Y = Y + 20;
            }
            // Here we draw the traces
            // first we split the Traces at the break rows
            string[] traces = exception.StackTrace.Split('\n');
            bool screenfull = false;
            for (int i = 0; i < traces.Length && !screenfull ; i++)
            {
                exceptlen = traces[i].Length;
                part_max = exceptlen / maxcharlength + 1;//give the number of rows
                charlength = maxcharlength;
                for (int j = 0; j < part_max && !screenfull; j++)
                {
                    if (j == part_max - 1) //last one (not complete charlength)
                    {
                        charlength = exceptlen % maxcharlength;
                    }
                    else // others with full charlength
                    {
                        charlength = maxcharlength;
                    }
                    spriteBatch.DrawString(font, traces[i].Substring(j * maxcharlength, charlength), new Vector2(100f, Convert.ToSingle(Y)), Color.White);
                    Y = Y + 20;
                    // Stop after Y passes 650 so the trace stays inside the 720-pixel-high back
                    // buffer. The line that crosses 650 is still drawn.
                    if (Y > 650) //screen was full - otherwise the loop would stop somewhere in the middle since the draw continues to the bottom
                    {
                        screenfull = true;
                    }
                }
            }

            // Stop Drawing
            spriteBatch.End();
            //update Draw with gameTime()
            base.Draw(gameTime);
        }
    }
}
