using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FlightAdventure2
{
    /// <summary>
    /// The race start countdown ("3", "2", "1", "GO!") and the race clock with its time limit.
    /// Update gets the race time in ticks of 30 per second; times handed to SetWinningTime and
    /// SetSecondTime are race times too. The centisecond fields count from the start signal.
    /// </summary>
    public class Countdown
    {
        public const int ticksPerSecond = 30;
        /// <summary>Length of the countdown before the start signal.</summary>
        public const int countdownTicks = 3 * ticksPerSecond;
        const int lastMinuteTicks = 60 * ticksPerSecond;

        public bool countdownActive = false;
        public bool signalStart = false;
        public bool signalLastMinute = false;
        public bool signalEnd = false;

        /// <summary>The race time of the last Update.</summary>
        public int currentTime = 0;
        /// <summary>Time limit of a race in ticks after the start signal (five minutes).</summary>
        public int maxTime = 5 * 60 * ticksPerSecond;

        /// <summary>Race time so far.</summary>
        public int centiSeconds = 0;
        /// <summary>Time left before the limit, counted down in the last minute.</summary>
        public int centiSecondsLastMinute = 0;
        public int centiSecondsFirst = 0;
        public int centiSecondsSecond = 0;
        /// <summary>The race time of the start signal in centiseconds; subtracted from race times.</summary>
        public int centiSecondsOffset = ToCentiSeconds(countdownTicks);

        int countdownStartTime = 0;
        int startTime = 0;

        SpriteBatch spriteBatch;

        public static int ToCentiSeconds(int ticks)
        {
            return Convert.ToInt32(Convert.ToDouble(ticks) * 100.0 / ticksPerSecond);
        }

        public void Init(GraphicsDevice device)
        {
            spriteBatch = new SpriteBatch(device);
        }

        /// <summary>Gets ready for a new race; the countdown starts with the next Update.</summary>
        public void Reset()
        {
            countdownActive = false;
            signalStart = false;
            signalLastMinute = false;
            signalEnd = false;
            centiSeconds = 0;
            centiSecondsLastMinute = 0;
            centiSecondsFirst = 0;
            centiSecondsSecond = 0;
        }

        public void Update(int raceTime)
        {
            currentTime = raceTime;

            if (!countdownActive && !signalStart)
            {
                countdownActive = true;
                countdownStartTime = raceTime;
            }

            if (countdownActive && raceTime - countdownStartTime >= countdownTicks)
            {
                countdownActive = false;
                signalStart = true;
                startTime = raceTime;
                centiSecondsOffset = ToCentiSeconds(raceTime);
            }

            if (signalStart && !signalEnd)
            {
                centiSeconds = ToCentiSeconds(raceTime) - centiSecondsOffset;
                int ticksLeft = maxTime - (raceTime - startTime);
                signalLastMinute = ticksLeft <= lastMinuteTicks;
                centiSecondsLastMinute = ToCentiSeconds(Math.Max(ticksLeft, 0));
                if (ticksLeft <= 0)
                    signalEnd = true;
            }
        }

        public void SetWinningTime(int raceTime)
        {
            centiSecondsFirst = ToCentiSeconds(raceTime) - centiSecondsOffset;
        }

        public void SetSecondTime(int raceTime)
        {
            centiSecondsSecond = ToCentiSeconds(raceTime) - centiSecondsOffset;
        }

        /// <summary>The seconds left while the countdown runs, then "GO!" for a second.</summary>
        public void Draw(SpriteFont font)
        {
            string text;
            if (countdownActive)
                text = (1 + (countdownTicks - 1 - (currentTime - countdownStartTime)) / ticksPerSecond).ToString();
            else if (signalStart && !signalEnd && currentTime - startTime < ticksPerSecond)
                text = "GO!";
            else
                return;

            Vector2 size = font.MeasureString(text) * 3.0f;
            spriteBatch.Begin();
            spriteBatch.DrawString(font, text, new Vector2(640.0f - size.X / 2.0f, 300.0f - size.Y / 2.0f), Color.Gold, 0, Vector2.Zero, 3.0f, SpriteEffects.None, 0);
            spriteBatch.End();
        }
    }
}
