/*
 * Four drag-only fuselage elements that turn the element-frame velocity into a quadratic drag
 * force of 0.5*rho*A*C*v² on selected axes. Each takes its moment as the CoG offset crossed with
 * that force, and none of them uses the angular velocity argument.
 */
using System;
using Microsoft.Xna.Framework;

namespace ObroNex
{
    /// <summary>
    /// Fuselage class. There are four classes derived from this one. But they have a common interface to get the
    /// simulation results. We use these classes here as only a cube is equivalent to eg. a motor frame or to the
    /// nose of an aircraft seen as the DSE is a cube
    /// 
    /// </summary>
    public class PEFuselageMotor : PhysicalElement
    {
        /// <summary>
        /// A value of 1 gives the base drag coefficient 0.15, and 0 adds the full 0.53 for 0.68;
        /// GetForcesMoments recomputes Cd from this factor on every call.
        /// </summary>
        public float MillingEffectFactor = 1.0f;

        public float Cd = 0;

        public override void GetForcesMoments(Vector3 Velocity_pe, Vector3 AngularVelocity_pe, float RHO_dyn)
        {
            // The area is pi times the Y and Z dimensions.
            float A = ADElementData.DimensionY * ADElementData.DimensionZ * (float)Math.PI;
            Cd = 0.15f + 0.53f * (1.0f - MillingEffectFactor);

            float Fy = 0;

            Vector3 V = Velocity_pe;
            Fy = 0.5f * RHO_dyn * A * Cd * V.X * V.X;

            // Drag acts only while V.X is negative, and then along +X, opposing that motion.
            if (V.X >= 0)
            {
                Fy = 0;
            }
            Force_pe.X = Fy;
            Force_pe.Y = 0;
            Force_pe.Z = 0;

            Moment_pe = Vector3.Cross(CGCoordinates_pe, Force_pe);
        }        
    }

    public class PEFuselageCockpit : PhysicalElement
    {

        public override void GetForcesMoments(Vector3 Velocity_pe, Vector3 AngularVelocity_pe, float RHO_dyn)
        {
            float Fy = 0;
            float A = ADElementData.DimensionY * ADElementData.DimensionX;

            Vector3 V = Velocity_pe;
            // Sideways drag from V.Z uses the Y-by-X face, and vertical drag from V.Y uses the
            // Z-by-X face, both with a fixed coefficient of 0.35. Each force opposes the sign of
            // its own velocity component.
            Fy = 0.5f * RHO_dyn * A * 0.35f * V.Z * V.Z;

            if (V.Z > 0)
            {
                Fy = -Fy;
            }

            float Fz = 0;
            A = ADElementData.DimensionZ * ADElementData.DimensionX;

            Fz = 0.5f * RHO_dyn * A * 0.35f * V.Y * V.Y;

            if (V.Y > 0)
            {
                Fz = -Fz;
            }

            // The value based on V.Z goes to Z and the value based on V.Y goes to Y; X receives no
            // force.
            Force_pe.X = 0;
            Force_pe.Y = Fz;
            Force_pe.Z = Fy;

            Moment_pe = Vector3.Cross(CGCoordinates_pe, Force_pe);
        }
    }

    public class PEFuselageTailStart : PhysicalElement
    {
        /// <summary>
        /// Runs the same computation as PEFuselageCockpit.
        /// </summary>
        public override void GetForcesMoments(Vector3 Velocity_pe, Vector3 AngularVelocity_pe, float RHO_dyn)
        {
            float Fy = 0;
            float A = ADElementData.DimensionY * ADElementData.DimensionX;

            Vector3 V = Velocity_pe;
            Fy = 0.5f * RHO_dyn * A * 0.35f * V.Z * V.Z;

            if (V.Z > 0)
            {
                Fy = -Fy;
            }

            float Fz = 0;
            A = ADElementData.DimensionZ * ADElementData.DimensionX;

            Fz = 0.5f * RHO_dyn * A * 0.35f * V.Y * V.Y;

            if (V.Y > 0)
            {
                Fz = -Fz;
            }

            Force_pe.X = 0;
            Force_pe.Y = Fz;
            Force_pe.Z = Fy;

            Moment_pe = Vector3.Cross(CGCoordinates_pe, Force_pe);
        }
    }


    public class PEFuselageTailEnd: PhysicalElement
    {
        public override void GetForcesMoments(Vector3 Velocity_pe, Vector3 AngularVelocity_pe, float RHO_dyn)
        {
            float Fy = 0;
            float A = ADElementData.DimensionY * ADElementData.DimensionX;

            Vector3 V = Velocity_pe;
            Fy = 0.5f * RHO_dyn * A * 0.35f * V.Z * V.Z;

            if (V.Z > 0)
            {
                Fy = -Fy;
            }

            float Fz = 0;
            A = ADElementData.DimensionZ * ADElementData.DimensionX;

            Fz = 0.5f * RHO_dyn * A * 0.35f * V.Y * V.Y;

            if (V.Y > 0)
            {
                Fz = -Fz;
            }

            float Fx = 0;
            A = ADElementData.DimensionY * ADElementData.DimensionZ;

            // Axial drag on the Y-by-Z face acts only while V.X is positive, pointing along -X; a
            // V.X of zero or less gives no axial force.
            Fx = 0.5f * RHO_dyn * A * 0.35f * V.X * V.X;

            if (V.X > 0)
            {
                Fx = -Fx;
            }
            else
            {
                Fx = 0;
            }

            Force_pe.X = Fx;
            Force_pe.Y = Fz;
            Force_pe.Z = Fy;

            Moment_pe = Vector3.Cross(CGCoordinates_pe, Force_pe);
        } 
    }
}
