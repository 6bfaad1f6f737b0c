using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace ObroNex
{
    public class PhysicsHelper
    {
        private static PhysicsHelper instance;

        private PhysicsHelper()
        {
            // Altitude maps to air density. It holds the sea-level value up to 4000, falls to half
            // by 4250 and reaches 0 at 4500.
            RHO_dyn.Keys.Add(new CurveKey(0, 1.225f)); //curve,1.225 at section 0
            RHO_dyn.Keys.Add(new CurveKey(4000, 1.225f));
            RHO_dyn.Keys.Add(new CurveKey(4250, 0.6125f));
            // With the Curve's default post-loop setting, altitudes above 4500 evaluate to this
            // last value.
            RHO_dyn.Keys.Add(new CurveKey(4500, 0)); //no more atmosphere
        }

        public static PhysicsHelper Instance
        {
            get
            {
                // Created on first access. The density keys are added only here, so RHO_dyn is
                // filled once through Instance.
                if (instance == null)
                    instance = new PhysicsHelper();
                return instance;
            }
        }

        #region Statics Members

        public static float RHO_std = 1.225f; //standard sea-level air density, kg / m3

        public static float Cr_WheelOnAsphalt = .03f; //default coefficients of rolling friction
        public static float Cr_WheelOnEarth = .05f;

        public static float Cs_WheelOnAsphalt = .9f; //default coefficient of sliding friction
        public static float Cs_SteelOnEarth = 2.0f;

        public static float Cd_Plate = 1.1f; //used for modelling skis on snow (1.1 is the coefficient of drag of a 50cm x 100cm flat plate)

        public static float Ck_WheelOnAsphalt = 2f; //used in Pacejka tire model
        public static float Ck_SteelOnEarth = .5f;

        public static float Cmax = .5f; //used in Towing model  

        public static float g = 9.81f; //std accel due to gravity 

        #endregion

        public Curve RHO_dyn = new Curve();

        #region Unit Conversionsss

        /// <summary>
        /// For example, 10 knots gives 5.1444 m/s.
        /// </summary>
        public static float Knots2MetersPerSecond(float Knots)
        {
            return Knots * .51444f;
        }

        public static float MetersPerSecond2Knots(float MetersPerSecond)
        {
            return MetersPerSecond * 1.9438f;
        }

        public static float KilometersPerHour2Knots(float KilometersPerHour)
        {
            return KilometersPerHour * .53996f;
        }

        public static float Knots2KilometersPerHour(float Knots)
        {
            return Knots * 1.852f;
        }

        public static float KilometersPerHour2MetersPerSecond(float KilometersPerHour)
        {
            return KilometersPerHour * .27778f;
        }

        public static float MetersPerSecond2KilometersPerHour(float MetersPerSecond)
        {
            return MetersPerSecond * 3.6f;
        }

        public static float MetersPerSecond2MilesPerHour(float MetersPerSecond)
        {
            return MetersPerSecond * 2.236f;
        }

        #endregion
        /// <summary>
        /// Advances one step of dT. Velocity gains Acceleration*dT, while Position gains
        /// Velocity*dT plus 0.5*Acceleration*dT^2. For example, a=10 and dT=0.1 from rest add 1 to
        /// Velocity and 0.05 to Position. The angular pair follows the same pattern.
        /// </summary>
        public static void IEM1(ref Vector3 Position, ref Vector3 Velocity,Vector3 Acceleration,
            ref Vector3 Orientation, ref Vector3 AngularVelocity, Vector3 AngularAcceleration, float dT)
        {
            Position += Vector3.Multiply(Velocity, dT) + Vector3.Multiply(Acceleration, (float)(.5 * dT * dT)); //update position
            Velocity += Vector3.Multiply(Acceleration, (float)(dT)); //update linear velocity

            Orientation += Vector3.Multiply(AngularVelocity, dT) + Vector3.Multiply(AngularAcceleration, (float)(.5 * dT * dT));
            AngularVelocity += Vector3.Multiply(AngularAcceleration, (float)(dT));
        }

        /// <summary>
        /// Rounds each component through Math.Round on double, which uses round-half-to-even.
        /// nDecimals must be between 0 and 15.
        /// </summary>
        public static Vector3 Round(Vector3 vVec, int nDecimals)
        {
            return new Vector3()
            {
                X = (float)System.Math.Round(vVec.X, nDecimals),
                Y = (float)System.Math.Round(vVec.Y, nDecimals),
                Z = (float)System.Math.Round(vVec.Z, nDecimals)
            };
        }

        /// <summary>
        /// Zeroes each component whose magnitude is strictly below SmoothFactor. A value equal to
        /// it is kept, and a factor of 0 or less zeroes nothing.
        /// </summary>
        public static void ZeroSmoothValues(ref Vector3 vec, float SmoothFactor)
        {
            if (System.Math.Abs(vec.X) < SmoothFactor)
                vec.X = 0f;
            if (System.Math.Abs(vec.Y) < SmoothFactor)
                vec.Y = 0f;
            if (System.Math.Abs(vec.Z) < SmoothFactor)
                vec.Z = 0f;
        }
    }
}
