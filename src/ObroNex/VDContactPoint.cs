using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace ObroNex
{
    /// <summary>
    /// Container class to save the relevant information 
    /// about an aircrafts contact points
    /// used in particular for landing 
    /// (but could be also used for other collisions)
    /// </summary>
    public class ContactPoint
    {
        /// <summary>
        /// This is the contact point coordinate in the 
        /// kassen coordinates system near the point of gravity
        /// </summary>
        public Vector3 DCCordinates_pe = Vector3.Zero;
        /// <summary>
        /// This is the contact point coordinate in the 
        /// coordinate system with the point of 
        /// gravity as origin 
        /// and the aircrafts axes as the coordinates axes.
        /// Basically obtained by differencing the DCcoordinates 
        /// from the [0,0,0] point of gravity
        /// </summary>
        public Vector3 CGCoordinates_pe = Vector3.Zero;
        /// <summary>
        /// This is the contact point coordinate in the world 
        /// coordinate system.
        /// Free 3d rotated with the full 3 degrees of freedom
        /// </summary>
        public Vector3 CGCoordinates_wd = Vector3.Zero;
        /// <summary>
        /// Is this contact point in ground contact?
        /// </summary>
        public bool GroundContact = false;
        /// <summary>
        /// The normal vector to the surface (at the contact point)
        /// </summary>
        public Vector3 Normal_wd = Vector3.Zero;
        /// <summary>
        /// The distance of the contact point 
        /// to the ground (negative if ground contact).
        /// </summary>
        public float HeightAboveGround = 0;
        /// <summary>
        /// The force on the surface expressed in the 
        /// world coordinate system (to calculate rotation)
        /// </summary>
        public Vector3 NormalForce_wd = Vector3.Zero;
         /// <summary>
        /// The impact velocity expressed in the 
        /// coordinate system
        /// in which this contanct point is described
        /// </summary>
        public Vector3 ImpactVelocity_pe = Vector3.Zero;
       /// <summary>
        /// The location of this CP
        /// </summary>
        public CPLocation CPLoc = CPLocation.CPCoG;




        /// <summary>
        /// We only need a normal constructor,
        /// the default is private to avoid trouble
        /// </summary>
        private ContactPoint()
        {
        }

        /// <summary>
        /// The normal used constructors.
        /// </summary>
        /// <param name="DCCordinates_pe">
        /// Given in the app object coordinate system (pe coordinates)
        /// </param>
        public ContactPoint( Vector3 DCCordinates_pe, CPLocation CPL)
        {
            // The given coordinate is stored as it is, while the CG and world coordinates keep
            // their zero defaults. Those fields, together with ground contact, height, normal,
            // force and impact velocity, only hold meaningful values once they have been assigned
            // elsewhere.
            this.DCCordinates_pe = DCCordinates_pe;
            // CPL is also the key this point has in a ContactPoints set. Because the set is a
            // Dictionary, two points with the same location cannot be stored together, and adding
            // a second one with that key throws.
            this.CPLoc = CPL;
        }


        /// <summary>
        /// The CP location, one flag per point on the airframe
        /// </summary>
        [Flags]
        public enum CPLocation : uint
        { 
            /// <summary>
            /// Each member is a distinct single bit, so locations combine with bitwise OR into a
            /// uint mask such as ContactPoints.CPLocations. A new member must take an unused power
            /// of two, or its bit would overlap an existing location when masks are tested.
            /// </summary>
            CPUpperRightFront = 1,
            CPUpperLeftFront = 2,
            CPUpperRightBack = 4,
            CPUpperLeftBack = 8,
            /// <summary>
            /// CoG is the default location of a ContactPoint, and it is the only bit in the default
            /// ContactPoints.CPLocations mask.
            /// </summary>
            CPCoG = 16,
            /// <summary>
            /// The four lower corner points sit in the top byte (bits 24 to 27), apart from the
            /// upper corners and CoG in bits 0 to 4. CPLowerRightFront is 2^24 = 16777216 and
            /// CPLowerLeftBack is 2^27 = 134217728, which leaves bits 28 to 31 free in the uint.
            /// </summary>
            CPLowerRightFront = 16777216,
            CPLowerLeftFront = 33554432,
            CPLowerRightBack = 67108864,
            CPLowerLeftBack = 134217728,

            /// <summary>
            /// Fuselage points run from bit 5 (32) through bit 15 (32768), so they fall between the
            /// upper corners and the wing points without sharing a bit with either.
            /// </summary>
            CPSpinner = 32,
            CPEngineFrontBelly = 64,
            CPEngineRearBelly = 128,
            CPRadiatorBellyFront = 256,
            CPRadiatorBellyRear = 512,
            CPTailBelly = 1024,
            CPTailBack = 2048,
            CPRudderRear = 4096,
            CPRudderFront = 8192,
            CPCockpit = 16384,
            CPEngineUpper = 32768,

            /// <summary>
            /// Wing and elevator points take bits 16 to 23 (65536 up to 8388608), which ends
            /// exactly where the lower corners start at bit 24. Another airframe point therefore
            /// has to go in bits 28 to 31.
            /// </summary>
            CPWingRightFront = 65536,
            CPWingRightRear = 131072,
            CPElevatorRightFront = 262144,
            CPElevatorRightRear = 524288,
            CPElevatorLeftRear = 1048576,
            CPElevatorLeftFront = 2097152,
            CPWingLeftRear = 4194304,
            CPWingLeftFront = 8388608

        }  // CPLocation
             
    } // ContactPoint

    /// <summary>
    /// Just a storage class to be able to pass the whole 
    /// set of contactpoints 
    /// used mainly for landing and ground-contact
    /// </summary>
    public class ContactPoints : Dictionary<ContactPoint.CPLocation, ContactPoint>
    {
        /// <summary>
        /// The total length of the aircraft along its main axis (x axis)
        /// we need this for tail-dragging checks
        /// </summary>
        public float TotalLength = 0;
        /// <summary>
        /// The minimal Height above ground of the whole set of contact points
        /// We need to get this to eventually correct the position vector 
        /// of the a/c (together with the overall normal vector  )
        /// </summary>
        public float MinHightAboveGround = 0;
        /// <summary>
        /// The position correction vector in world displacements
        /// </summary>
        public Vector3 PosCorrect_wd = Vector3.Zero;
        /// <summary>
        /// The velocity correction vector in world displacements
        /// </summary>
        public Vector3 VelCorrect_wd = Vector3.Zero;
        /// <summary>
        /// Is any of the points in the set in Ground contact?
        /// We set this true if at least one of the points is in ground contact
        /// </summary>
        public bool GroundContact = false;
       /// <summary>
        /// The resulting normal vector to the surface (at the contact points)
        /// </summary>
        public Vector3 ResNormal_wd = Vector3.Zero;
        /// <summary>
        /// The vector describing the impact of the point (used to display 
        /// a vector of the impact on the plane)
        /// </summary>
        public Vector3 TVector_pe = Vector3.Zero;
        /// <summary>
        /// How many of the set of contact points
        /// are in ground contact?
        /// </summary>
        public int NumberOfContacts = 0;
        /// <summary>
        /// If true we have a big problem and the aircraft is destroyed
        /// </summary>
        public bool FatalDamage = false;
        /// <summary>
        /// Alter this factor to make the imaginary surface "tighter"
        /// to fit the aircraft. We use this to adapt for walking the aircraft
        /// to keep CG in a close distance to the ground.
        /// </summary>
        public float TweakFactor = 1f;
        /// <summary>
        /// The mask of locations: 
        /// make sure that we have enough contact points
        /// and also we just consider points in this set.
        /// By default only the CoG position is in the set
        /// </summary>
        public uint CPLocations = (uint)ContactPoint.CPLocation.CPCoG;
    /// <summary>
        /// This number is useful to check tail-dragging  
        /// </summary>
        public static uint CPLocFuselage = (uint)ContactPoint.CPLocation.CPCockpit | (uint)ContactPoint.CPLocation.CPEngineFrontBelly |
                                           (uint)ContactPoint.CPLocation.CPEngineRearBelly | (uint)ContactPoint.CPLocation.CPEngineUpper |
                                           (uint)ContactPoint.CPLocation.CPRadiatorBellyFront | (uint)ContactPoint.CPLocation.CPRadiatorBellyRear |
                                           (uint)ContactPoint.CPLocation.CPSpinner |
                                           (uint)ContactPoint.CPLocation.CPTailBelly | (uint)ContactPoint.CPLocation.CPTailBack;
      /// <summary>
        /// This number is useful to check tail-dragging  
        /// </summary>
        public static uint CPLocTail = (uint)ContactPoint.CPLocation.CPTailBack | (uint)ContactPoint.CPLocation.CPTailBelly;
 /// <summary>
       /// This number is useful to check tail-dragging  
       /// </summary>
        public static uint CPLocLeftWing = (uint)ContactPoint.CPLocation.CPWingLeftFront | (uint)ContactPoint.CPLocation.CPWingLeftRear;
/// <summary>
       /// This number is useful to check tail-dragging  
       /// </summary>
        public static uint CPLocRightWing = (uint)ContactPoint.CPLocation.CPWingRightFront | (uint)ContactPoint.CPLocation.CPWingRightRear;
           


    }
}
