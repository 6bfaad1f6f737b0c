/*
 * Computes the drag of the deflected lower rudder, slipstream included, and its moment from a
 * lever arm that moves with the deflection.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

namespace ObroNex
{
    public class PERudderLower : PhysicalElement
    {
        // fuer den Ovearll CP Calculation muss der CP der Ruderflaeche berechnet sein, deshalb berechne ich hier diese force inkl CP
        public float RudderDeflection = 0.0f;

        // berechnet die LIFT Komponente
        public override void GetForcesMoments(Vector3 Velocity_pe, Vector3 AngularVelocity_pe, float RHO_dyn)
        {
            float AreaRudder = 0.0f;
            float Cd_Rudder = 0.0f;

            Velocity_pe = Velocity_pe + SlipStreamVelocity_pe;

            // RudderDeflection is in degrees; at 30 degrees the exposed area is 0.348 * 0.5 =
            // 0.174, the same for either direction.
            AreaRudder = (float)(0.348 * Math.Abs(Math.Sin(MathHelper.ToRadians(RudderDeflection))));

            Vector3 VelocityPE = Velocity_pe;

            Cd_Rudder = 0.5f * RHO_dyn * AreaRudder * PhysicsHelper.Cd_Plate * VelocityPE.X * VelocityPE.X;

            Force_pe.X = Cd_Rudder;
            Force_pe.Y = 0.0f;
            Force_pe.Z = 0.0f;

            Vector3 moment_position = Vector3.Zero;
            moment_position.X = CGCoordinates_pe.X;
            moment_position.Y = 0.0f;
            // Unlike the area, the Z lever arm keeps the sign of the deflection: 30 degrees gives
            // -0.59 * 0.5 / 2 = -0.1475.
            moment_position.Z = -(float)(0.59 * Math.Sin(MathHelper.ToRadians(RudderDeflection))) / 2.0f;

            Moment_pe = Vector3.Cross(moment_position, Force_pe);
        }
    }
}
