/*
 * Checks the race clock and the camera path curve without a running game. Countdown is fed
 * absolute tick times: the first Update starts a 90-tick countdown, and after that the race time
 * counts in centiseconds at 10/3 per tick. Curve3D is filled with points and keys, has its
 * tangents set, and is then sampled by key.
 */
using FlightAdventure2;
using Microsoft.Xna.Framework;
using Xunit;

namespace FlightAdventure2.Tests
{
    public class RaceClockTests
    {
        [Fact]
        public void CountdownGivesTheStartSignalAfterThreeSecondsAndTimesFromThere()
        {
            Countdown countdown = new Countdown();
            countdown.Reset();
            // The first update fixes the countdown start at tick 10, so the start signal is due at
            // 10 + 90 = 100 and not at 99.
            countdown.Update(10);
            countdown.Update(10 + 89);
            Assert.True(countdown.countdownActive);
            Assert.False(countdown.signalStart);

            countdown.Update(10 + 90);
            Assert.True(countdown.signalStart);
            Assert.False(countdown.countdownActive);

            countdown.Update(10 + 90 + 45);  // 1.5 s of race
            // 45 race ticks × 10/3 give 150 centiseconds.
            Assert.Equal(150, countdown.centiSeconds);
            // SetWinningTime takes an absolute tick and subtracts the countdown, so 300 race ticks
            // become 1000 centiseconds.
            countdown.SetWinningTime(10 + 90 + 300);
            Assert.Equal(1000, countdown.centiSecondsFirst);
        }

        [Fact]
        public void CountdownWarnsInTheLastMinuteAndEndsAtTheTimeLimit()
        {
            Countdown countdown = new Countdown();
            countdown.maxTime = 3000;
            countdown.Reset();
            countdown.Update(0);
            countdown.Update(90);

            // With maxTime 3000 the last-minute warning comes 1800 ticks before the end, which
            // leaves 6000 centiseconds; one tick earlier it is still off.
            countdown.Update(90 + 3000 - 1801);
            Assert.False(countdown.signalLastMinute);
            countdown.Update(90 + 3000 - 1800);
            Assert.True(countdown.signalLastMinute);
            Assert.Equal(6000, countdown.centiSecondsLastMinute);
            Assert.False(countdown.signalEnd);

            countdown.Update(90 + 3000);
            Assert.True(countdown.signalEnd);
            Assert.Equal(0, countdown.centiSecondsLastMinute);

            // Reset clears all three signals, so the same clock can serve the next race.
            countdown.Reset();
            Assert.False(countdown.signalStart || countdown.signalEnd || countdown.signalLastMinute);
        }

        [Fact]
        public void CurvePassesThroughItsPointsAndHoldsPastTheLastKey()
        {
            Curve3D curve = new Curve3D();
            Vector3 a = new Vector3(0, 10, 0), b = new Vector3(100, 20, -50), c = new Vector3(150, 0, -200);
            curve.AddPoint(a, 0);
            curve.AddPoint(b, 80);
            curve.AddPoint(c, 200);
            // Tangents are set once all points are in and before the curve is sampled.
            curve.SetTangents();

            Assert.Equal(a, curve.GetPointOnCurve(0));
            Assert.Equal(b, curve.GetPointOnCurve(80));
            Assert.Equal(c, curve.GetPointOnCurve(200));
            // A key past the last one returns the last point itself.
            Assert.Equal(c, curve.GetPointOnCurve(300));
            Vector3 between = curve.GetPointOnCurve(40);
            // Between keys only a range for X is checked, strictly inside the X values of the two
            // neighbouring points.
            Assert.InRange(between.X, 1, 99);
        }
    }
}
