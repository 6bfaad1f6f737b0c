/*
 * Computes an aerodynamic force on the element from each velocity component separately, then the
 * moment of that force about the centre of gravity.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

namespace ObroNex
{
    public class PEGear : PhysicalElement
    {
        // berechnet die LIFT Komponente
        public override void GetForcesMoments(Vector3 Velocity_pe, Vector3 AngularVelocity_pe, float RHO_dyn)
        {
            float Cl_Fin = 0.0f;
            float WingSurface = 0.0f;

            WingSurface = this.ADElementData.DimensionY * this.ADElementData.DimensionX;

            Vector3 VelocityPE = Velocity_pe;

            // Each axis uses 0.5 * RHO_dyn * area * 0.35 * v squared and flips the sign when v is
            // positive, so the force opposes the motion; RHO_dyn 1.2, area 2 and Z velocity 10
            // give 42, stored as -42.
            Cl_Fin = 0.5f * RHO_dyn * WingSurface * 0.35f * VelocityPE.Z * VelocityPE.Z;

            // seitenruder
            if (VelocityPE.Z > 0)
                Cl_Fin *= -1;

            float CDx_Fin = 0.0f;
            float WingSurfacex = 0.0f;

            WingSurfacex = this.ADElementData.DimensionZ * this.ADElementData.DimensionX;

            Vector3 VelocityPEx = Velocity_pe;

            CDx_Fin = 0.5f * RHO_dyn * WingSurfacex * 0.35f * VelocityPEx.Y * VelocityPEx.Y;

            // seitenruder
            if (VelocityPEx.Y > 0)
                CDx_Fin *= -1;

            float CDy_Fin = 0.0f;
            float WingSurfacey = 0.0f;

            WingSurfacey = this.ADElementData.DimensionY * this.ADElementData.DimensionZ;

            Vector3 VelocityPEy = Velocity_pe;

            CDy_Fin = 0.5f * RHO_dyn * WingSurfacey * 0.35f * VelocityPEy.X * VelocityPEy.X;

            // seitenruder
            if (VelocityPEy.X > 0)
                CDy_Fin *= -1;


            // Each force axis gets the term built from that axis's own velocity and the area
            // spanned by the two other dimensions.
            Force_pe.X = CDy_Fin;
            Force_pe.Y = CDx_Fin;
            Force_pe.Z = Cl_Fin;

            Moment_pe = Vector3.Cross(CGCoordinates_pe, Force_pe);
        }
    }
}
