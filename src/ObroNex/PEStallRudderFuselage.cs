using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

namespace ObroNex
{
    public class PEStallRudderFuselage : PhysicalElement
    {
        // fuer den Ovearll CP Calculation muss der CP der Ruderflaeche berechnet sein, deshalb berechne ich hier diese force inkl CP

        // berechnet die LIFT Komponente
        public override void GetForcesMoments(Vector3 Velocity_pe, Vector3 AngularVelocity_pe, float RHO_dyn)
        {
            float Cl_Fin = 0.0f;
            float WingSurface = 0.0f;

            WingSurface = this.ADElementData.DimensionY * this.ADElementData.DimensionX;

            Vector3 VelocityPE = Velocity_pe;

            // Flat-plate drag, 0.5 * rho * area * Cd * vz^2. Squaring loses the sign, so it is
            // restored below to keep the force opposing... actually along the sign of the Z
            // velocity.
            Cl_Fin = 0.5f * RHO_dyn * WingSurface * PhysicsHelper.Cd_Plate * VelocityPE.Z * VelocityPE.Z;

            // At vz = 0 the force is zero, so the sign choice there does not matter.
            if (VelocityPE.Z < 0)
                Cl_Fin *= -1;

            Force_pe.X = 0.0f;
            Force_pe.Y = 0.0f;
            Force_pe.Z = Cl_Fin;

            // Moment about the CG from the force applied at this element's CG offset.
            Moment_pe = Vector3.Cross(CGCoordinates_pe, Force_pe);
        }
    }
}
