/*
 * Loads a binary sphere tree for one model and tests it against another object's tree by
 * descending both trees wherever their bounding spheres overlap. The test reports the element ids
 * of the first touching leaf pair that passes the flavor filters. LoadContent opens the file, and
 * Init fills positions and orientations with numGates fixed offset sets before reading the index
 * and value arrays. Update, or UseCoordinateSet, which calls it, must set world and worldScale on
 * both objects before a test, because CollidesWith copies the opponent's arrays, world and scale
 * into fields that CheckCollisionLevel and CheckCollision read. GetRelevantSpheresForLevel instead
 * gathers the spheres of one tree level in model coordinates for drawing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.IO;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace FlightAdventure2
{
    /// <summary>
    /// Holds one model's sphere tree plus the state of the test currently running against an
    /// opponent.
    /// </summary>
    class CollisionObject
    {
        /// <summary>
        /// Node records of the tree. The root is at offset 0, and every traversal in this class
        /// starts from there.
        /// </summary>
        public int[] indices = null;
        /// <summary>
        /// Four floats per sphere: centre x, y and z in model space, then the radius. The first
        /// entry of a node record gives the offset of these four floats.
        /// </summary>
        public float[] values = null;

        /// <summary>
        /// References to the opponent's arrays, taken by CollidesWith and read throughout the
        /// recursion.
        /// </summary>
        public int[] opponent_indices = null;
        public float[] opponent_values = null;

        /// <summary>
        /// Length of positions and orientations. Init fills every entry from 0 to 56, so changing
        /// this needs matching entries there.
        /// </summary>
        public int numGates = 57;

        Vector3 correction = Vector3.Zero;

        /// <summary>
        /// The opponent's transform and scale, copied for each test so CheckCollision can place the
        /// opponent's spheres in world space.
        /// </summary>
        Matrix opponent_world;
        float opponent_worldScale;

        /// <summary>
        /// Scratch values that every CheckCollision call overwrites, so one instance can run only
        /// one test at a time.
        /// </summary>
        Vector3 A = new Vector3();
        Vector3 AT = new Vector3();
        Vector3 B = new Vector3();
        Vector3 BT = new Vector3();
        
        Vector3 D = new Vector3();
        float distanceAB;
        float lengthRadii;
        float RadiusA;
        float RadiusB;

        /// <summary>
        /// Filters copied in by CollidesWith. CheckStopRecursion requires every bit of a checked
        /// flavor to be present in the matching result.
        /// </summary>
        private EStructureElements MyFlavor;
        private EStructureElements OpponentFlavor;
        /// <summary>
        /// Element ids of the leaf pair that ended the last test. Both are reset at the start of
        /// each CollidesWith call.
        /// </summary>
        public EStructureElements MyResult = EStructureElements.empty;
        public EStructureElements OpponentResult = EStructureElements.empty;
        public EStructureElements MyFirstResult = EStructureElements.empty;
        public EStructureElements OpponentFirstResult = EStructureElements.empty;

        private bool CheckMyFlavor = false;
        private bool CheckOpponentFlavor = false;

        /// <summary>
        /// Filled by GetRelevantSpheresForLevel. centers and radii are built first, then combined
        /// into spheres as (x, y, z, radius).
        /// </summary>
        public List<Vector4> spheres;
        public List<Vector3> centers;
        public List<float> radii;
        Vector3 newSphere;

        Vector3 dcCOG_wd;

        /// <summary>
        /// Set by Update. CheckCollision transforms this object's sphere centres with it, so Update
        /// must run before a test.
        /// </summary>
        public Matrix world;
        /// <summary>
        /// Multiplies every radius in CheckCollision. It starts at 1 and is replaced by each
        /// Update.
        /// </summary>
        float worldScale = 1;

        /// <summary>
        /// Per-set offsets that UseCoordinateSet and GetADFTarget add to a base position. Only the
        /// Y of each orientation is filled, and it is used as yaw.
        /// </summary>
        public Vector3[] positions;
        public Vector3[] orientations;

        /// <summary>
        /// Adjusts one set. coord 0, 1 and 2 add to the position's X, Y and Z, 3 adds to the yaw in
        /// radians, and any other value changes nothing. no must lie in 0..numGates-1, after Init
        /// has run.
        /// </summary>
        public void UpdateCollisionOffset(int no, int coord, float amount)
        {
            switch (coord)
            {
                case 0:
                    positions[no].X += amount;
                    break;
                case 1:
                    positions[no].Y += amount;
                    break;
                case 2:
                    positions[no].Z += amount;
                    break;
                case 3:
                    orientations[no].Y += amount; //in Winkel
                    break;
            }
        }
    
        /// <summary>
        /// Resets every set to its fixed value. It then reads two Int32 counts followed by that
        /// many 4-byte indices and 4-byte floats, packed back to back.
        /// </summary>
        public void Init(ref BinaryReader reader)
        {
            correction = Vector3.Zero;
            positions = new Vector3[numGates];
            orientations = new Vector3[numGates];

            positions[0] = new Vector3(-269.75f, 7.40f, -379.20f);
            positions[1] = new Vector3(-401.25f, -0.25f, -574.85f);
            positions[2] = new Vector3(-458.30f, -4.8f, -748.89f);
            positions[3] = new Vector3(-645.85f, 1.22f, -1111.45f);
            positions[4] = new Vector3(-438.05f, -0.20f, -1256.10f);
            positions[5] = new Vector3(61.80f, -4.90f, -1195.35f);
            positions[6] = new Vector3(254.80f, -12.60f, -1330.05f);
            positions[7] = new Vector3(502.67f, 0.40f, -1348.25f);
            positions[8] = new Vector3(838.15f, -12.60f, -1691.35f);
            positions[9] = new Vector3(1057.00f, -9.5f, -2124.25f);
            positions[10] = new Vector3(1150.3501f, -2.6f, -2326.4497f);
            positions[11] = new Vector3(1106.55f, -2.7f, -2639.05f);
            positions[12] = new Vector3(987.80f, -6.60f, -2817.50f);

            orientations[0].Y = -0.008530006f;
            orientations[1].Y = MathHelper.ToRadians(15f);
            orientations[2].Y = 0.34906584f;
            orientations[3].Y = -0.43866763f;
            orientations[4].Y = 2.097197f;
            orientations[5].Y = 1.6585296f;
            orientations[6].Y = 2.097197f;
            orientations[7].Y = 2.2726645f;
            orientations[8].Y = MathHelper.ToRadians(-25f);
            orientations[9].Y = MathHelper.ToRadians(0f);
            orientations[10].Y = MathHelper.ToRadians(0f);
            orientations[11].Y = 0.0037358887f;
            orientations[12].Y = 1.3999993f;


            positions[13] = new Vector3(-630.2501f, -6.649f, 1695.25f);
            positions[14] = new Vector3(-448.9f, -12.2f, 1837.85f);
            positions[15] = new Vector3(-323.85f, -13.15f, 1854.2f);
            positions[16] = new Vector3(-209.75f, -12.6f, 1776.85f);
            positions[17] = new Vector3(101.1f, -10.65f, 2092.1f);
            positions[18] = new Vector3(238.55f, -9.95f, 2149.35f);
            positions[19] = new Vector3(604.95f, 11.65f, 2588.1f);
            positions[20] = new Vector3(74.2f, -3.3f, 2649.6f);
            positions[21] = new Vector3(-328.15f, -7.75f, 3003.9f);
            positions[22] = new Vector3(-650.1f, -11.55f, 3237.65f);
            positions[23] = new Vector3(-897.85f, 27.35f, 3251f);

            orientations[13].Y = 0.4585301f;
            orientations[14].Y = 1.061799f;
            orientations[15].Y = -0.9259338f;
            orientations[16].Y = -1.563667f;
            orientations[17].Y = 1.572197f;
            orientations[18].Y = 0.75853f;
            orientations[19].Y = 1.022198f;
            orientations[20].Y = 1.547197f;
            orientations[21].Y = 1.972664f;
            orientations[22].Y =-1.261332f;
            orientations[23].Y = 1.575f;


            positions[24] = new Vector3(-959.9f, 82.95f, 610.55f);
            positions[25] = new Vector3(-1221.95f, 50.15f, 934.8f);
            positions[26] = new Vector3(-1352.15f, 49.55f, 987.75f);
            positions[27] = new Vector3(-1560.2f, 59.75f, 735.45f);
            positions[28] = new Vector3(-1619.35f, 50.5f, 570.5f);
            positions[29] = new Vector3(-1708f, 52.25f, 479.25f);
            positions[30] = new Vector3(-1732.4f, 91.7f, 316.75f);

            orientations[24].Y = -0.325f;
            orientations[25].Y = -0.7f;
            orientations[26].Y = -1.56f;
            orientations[27].Y = 0.1f;
            orientations[28].Y = 0.625f;
            orientations[29].Y = 0.05f;
            orientations[30].Y = 0.05f;

            positions[31] = new Vector3(303.45f, 4.45f, 149.05f);
            positions[32] = new Vector3(541.23f, 4.05f, 151.55f);
            positions[33] = new Vector3(647.55f, 68f, 293.8f);
            positions[34] = new Vector3(610.75f, 42.95f, 524.65f);
            positions[35] = new Vector3(351.35f, 20.34f, 588.8f);
            positions[36] = new Vector3(18.70f, 6.50f, 575.20f);
            positions[37] = new Vector3(-222.45f, 14.45f, 264.20f);

            orientations[31].Y = 1.6f;
            orientations[32].Y = 0.85f;
            orientations[33].Y = -0.025f;
            orientations[34].Y = -0.775f;
            orientations[35].Y = -1.375f;
            orientations[36].Y = 0.875f;
            orientations[37].Y = 0.875f;

            positions[38] = new Vector3(-418.7f, 1.9f, -195.8f);
            positions[39] = new Vector3(-680.6f, 6.9f, -283.45f);
            positions[40] = new Vector3(-898.2f, 14.35f, -576.2f);
            positions[41] = new Vector3(-1143.75f, 9.75f, -457.85f);
            positions[42] = new Vector3(-1365.5f, 19f, -294.2f);
            positions[43] = new Vector3(-1610.303f, 52, -281.05f);
            positions[44] = new Vector3(-1670.7f, 28.55f, -139.35f);
            positions[45] = new Vector3(-1771.4f, 20.65f, 14.5f);
            positions[46] = new Vector3(-1858.1f, 70.9f, 136.7f);

            orientations[38].Y = 1.075f;
            orientations[39].Y = 1.075f;
            orientations[40].Y = 1.225f;
            orientations[41].Y = 0.025f;
            orientations[42].Y = - 1.45f;
            orientations[43].Y = -1.1f;
            orientations[44].Y = -0.65f;
            orientations[45].Y = -0.325f;
            orientations[46].Y = -0.9f;

            positions[47] = new Vector3(-1642.15f, 2.5f, 3089.95f);
            positions[48] = new Vector3(-1682.6f, -0.15f, 2893.65f);
            positions[49] = new Vector3(-1797.9f, 25.9f, 2780.55f);
            positions[50] = new Vector3(-2083.75f, 12f, 2467.3f);
            positions[51] = new Vector3(-2266.4f, 10.15f, 2209.7f);
            positions[52] = new Vector3(-2361.95f, 26.9f, 1551.3f);
            positions[53] = new Vector3(-2521.05f, -9.6f, 1268.2f);
            positions[54] = new Vector3(-2570.05f, 12.9f, 920.85f);
            positions[55] = new Vector3(-2816.6f, 13.7f, 284.15f);
            positions[56] = new Vector3(-2783.2f, 42.45f, -207.3f);

            orientations[47].Y = 0f;
            orientations[48].Y = 0.725f;
            orientations[49].Y = 0.725f;
            orientations[50].Y = 0.725f;
            orientations[51].Y = 0.5f;
            orientations[52].Y = 0.5f;
            orientations[53].Y = 0.5f;
            orientations[54].Y = 0.375f;
            orientations[55].Y = 0.125f;
            orientations[56].Y = 0.125f;

            // BinaryReader reads these counts as little-endian whatever the host byte order is.
            int dataLengthIndices = reader.ReadInt32();
            int dataLengthValues = reader.ReadInt32();

            indices = new int[dataLengthIndices];
            values = new float[dataLengthValues];

            // One buffer holds both arrays. For 3 indices and 2 values it is 20 bytes: indices at
            // bytes 0..11 and values at bytes 12..19.
            byte[] data = new byte[dataLengthIndices * 4 + dataLengthValues * 4];
            reader.Read(data, 0, dataLengthIndices * 4 + dataLengthValues * 4);

            int bytePosition = 0;
            byte[] value = new byte[4];
            // bytePosition carries over from this loop into the next one, so the values start
            // right after the last index.
            for (int i = 0; i < dataLengthIndices; i++)
            {
                ConvertBytes(ref data, bytePosition, ref value);

                indices[i] = BitConverter.ToInt32(value, 0);
                bytePosition += 4;
            }

            for (int i = 0; i < dataLengthValues; i++)
            {
                ConvertBytes(ref data, bytePosition, ref value);

                values[i] = BitConverter.ToSingle(value, 0);
                bytePosition += 4;
            }
        }

        /// <summary>
        /// Opens the named file through TitleContainer, so the path is resolved in title storage.
        /// The stream is closed only after Init has read it.
        /// </summary>
        public void LoadContent(string collisionFileName)
        {
            Stream collisionStreamFile = TitleContainer.OpenStream(collisionFileName);
            BinaryReader reader = new BinaryReader(collisionStreamFile);

            Init(ref reader);

            collisionStreamFile.Close();
        }

        /// <summary>
        /// Tests without flavor filters, so the first overlapping leaf pair ends the search.
        /// </summary>
        public bool CollidesWith(CollisionObject opponent)
        {
            bool result = false;

            // The opponent's arrays and transform are copied into fields because the recursive
            // helpers take only node offsets.
            this.opponent_indices = opponent.indices;
            this.opponent_values = opponent.values;

            this.opponent_world = opponent.world;
            this.opponent_worldScale = opponent.worldScale;

            // Clears the filters and results left by any earlier call.
            this.CheckMyFlavor = false;
            this.CheckOpponentFlavor = false;
            this.MyFlavor = EStructureElements.empty;
            this.OpponentFlavor = EStructureElements.empty;
            this.MyResult = EStructureElements.empty;
            this.OpponentResult = EStructureElements.empty;

            // Both walks start at the roots, which sit at offset 0 in each indices array.
            result = CheckCollisionLevel(0, 0, 0);

            return result;
        }

        /// <summary>
        /// Works like the other overload, except that a leaf pair ends the search only when its ids
        /// contain every bit of each flavor that is switched on.
        /// </summary>
        public bool CollidesWith(CollisionObject opponent, bool checkMyFlavor, EStructureElements myFlavor, bool checkOpponentFlavor, EStructureElements opponentFlavor)
        {
            bool result = false;

            this.opponent_indices = opponent.indices;
            this.opponent_values = opponent.values;

            this.opponent_world = opponent.world;
            this.opponent_worldScale = opponent.worldScale;

            this.CheckMyFlavor = checkMyFlavor;
            this.CheckOpponentFlavor = checkOpponentFlavor;
            this.MyFlavor = myFlavor;
            this.OpponentFlavor = opponentFlavor;
            this.MyResult = EStructureElements.empty;
            this.OpponentResult = EStructureElements.empty;

            result = CheckCollisionLevel(0, 0, 0);

            return result;
        }

        /// <summary>
        /// Walks the two sphere trees from the given node offsets. A node in indices is laid out as
        /// [offset of x,y,z,r in values, element id, child count, child offsets...]. Descent
        /// happens only while the parent spheres overlap, and stops at the first leaf pair that
        /// touches and passes the flavor filters.
        /// </summary>
        private bool CheckCollisionLevel(int myIndex, int opponentIndex, int displayLevel)
        {
            // crash stops the child loops below as soon as one branch finds a passing pair.
            bool crash = false;

            // Children are tested only when these two spheres overlap, so a miss here skips the
            // whole subtree pair.
            if (CheckCollision(myIndex, opponentIndex))
            {
                // is subcollision existing ?
                bool mySubCollisionExisting = (indices[myIndex + 2] > 0);
                bool opponentSubCollisionExisting = (opponent_indices[opponentIndex + 2] > 0);

                // if no subcollision exists return "collision" on this level
                if (!mySubCollisionExisting && !opponentSubCollisionExisting)
                {
                    // At a leaf pair the ids are stored first because CheckStopRecursion tests
                    // them. A rejected pair is cleared so the search can continue with the next
                    // pair.
                    this.MyResult = (EStructureElements)indices[myIndex + 1];
                    this.OpponentResult = (EStructureElements)opponent_indices[opponentIndex + 1];
                    crash = CheckStopRecursion(true);
                    if (!crash)
                    {
                        this.MyResult = EStructureElements.empty;
                        this.OpponentResult = EStructureElements.empty;
                    }
                }
                else
                {
                    // When only one side has children, that side's children are each tested
                    // against the same node of the other side. The else-if below is reached only
                    // when the opponent has children and this side has none.
                    if ((mySubCollisionExisting) && (!opponentSubCollisionExisting))
                    {
                        // go a level deeper in my structure
                        for (int k = 0; k < indices[myIndex + 2] && !crash; k++)
                        {
                            crash = this.CheckCollisionLevel(indices[myIndex + 3 + k], opponentIndex, displayLevel + 1);
                        }
                    }
                    else if (!mySubCollisionExisting)
                    {
                        // go a level deeper in opponent structure
                        for (int k = 0; k < opponent_indices[opponentIndex + 2] && !crash; k++)
                        {
                            crash = this.CheckCollisionLevel(myIndex, opponent_indices[opponentIndex + 3 + k], displayLevel + 1);
                        }
                    }
                    else
                    {
                        // go a level deeper in my structure and in opponent structure
                        for (int i = 0; i < indices[myIndex + 2] && !crash; i++)
                        {
                            // Every child on this side is paired with every child of the opponent,
                            // so nodes with 3 and 4 children give up to 12 recursive tests.
                            for (int k = 0; k < opponent_indices[opponentIndex + 2] && !crash; k++)
                            {
                                crash = CheckCollisionLevel(indices[myIndex + 3 + i], opponent_indices[opponentIndex + 3 + k], displayLevel + 1);
                            }
                        }
                    }

                }
            }

            // Results set at a passing leaf stay in the fields, so this expression carries the hit
            // up through every level of the recursion.
            return (MyResult > 0 || OpponentResult > 0);
        }

        /// <summary>
        /// Returns false when a requested flavor's bits are not all present in the matching result.
        /// CollidesWith copies the flavors into fields, and the recursion calls this method at
        /// each touching leaf pair.
        /// </summary>
        private bool CheckStopRecursion(bool currentState)
        {
            bool returnState = currentState;

            if (returnState)
            {
                if (CheckMyFlavor)
                {
                    // For example, a flavor with bits 0110 passes against a result of 1110 but not
                    // against 0100.
                    if ((MyFlavor & MyResult) != MyFlavor) returnState = false;
                }
                if (CheckOpponentFlavor)
                {
                    if ((OpponentFlavor & OpponentResult) != OpponentFlavor) returnState = false;
                }
            }

            return returnState;
        }

        /// <summary>
        /// Places each sphere in world space with its own object's matrix and scales its radius by
        /// that object's scale. It then compares the squared distance with the squared sum of the
        /// radii, which avoids a square root.
        /// </summary>
        private bool CheckCollision(int index, int opponentIndex)
        {
            A.X = values[indices[index]];
            A.Y = values[indices[index] + 1];
            A.Z = values[indices[index] + 2];
            RadiusA = values[indices[index] + 3] * worldScale;

            AT = Vector3.Transform(A, world);


            B.X = opponent_values[opponent_indices[opponentIndex]];
            B.Y = opponent_values[opponent_indices[opponentIndex] + 1];
            B.Z = opponent_values[opponent_indices[opponentIndex] + 2];
            RadiusB = opponent_values[opponent_indices[opponentIndex] + 3] * opponent_worldScale;

            BT = Vector3.Transform(B, opponent_world);

            D = BT - AT;

            distanceAB = D.LengthSquared();
            lengthRadii = (RadiusA + RadiusB) * (RadiusA + RadiusB);

            // The comparison is strict. Radii 2 and 3 give 25; centres 4 apart give 16, which is a
            // hit, while centres exactly 5 apart give 25, which is no hit.
            if (lengthRadii > distanceAB)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Replaces all three lists on each call. Level 0 yields the root sphere, level 1 its
        /// children, and so on; a branch that ends before the requested level adds nothing. Centres
        /// and radii stay in model space and are not scaled.
        /// </summary>
        public void GetRelevantSpheresForLevel(int level)
        {
            spheres = new List<Vector4>();
            centers = new List<Vector3>();
            radii = new List<float>();


            CollectSpheresAtLevel(level, 0);

            for (int i = 0; i < centers.Count; i++)
            {
                spheres.Add(new Vector4(centers[i], radii[i]));
            }
        }

        private void CollectSpheresAtLevel(int level, int index)
        {
            if (level <= 0) // only write if the level to draw is reched
            {
                newSphere = new Vector3(values[indices[index]], values[indices[index] + 1], values[indices[index] + 2]);
                centers.Add(newSphere);
                radii.Add(values[indices[index] + 3]);
            }
            else // recursion through all levels different from zero
            {
                // i holds the child count, so a leaf node loops zero times.
                for (int i = indices[index + 2], k = 0; k < i; k++)
                {
                    CollectSpheresAtLevel(level - 1, indices[index + 3 + k]);
                }
            }
        }

        /// <summary>
        /// dcCOG_wd is the centre of gravity rotated by worldOrientation and scaled. XNA multiplies
        /// row vectors left to right, so a point is moved by dcCOG_wd, rotated, moved back, scaled,
        /// and finally shifted to basePosition - dcCOG_wd.
        /// </summary>
        public void Update(Vector3 basePosition, Quaternion worldOrientation, float worldScale, Vector3 CenterOfGravity)
        {
            this.worldScale = worldScale;

            dcCOG_wd = Vector3.Transform(CenterOfGravity, worldOrientation) * worldScale;
            world =  Matrix.CreateTranslation(dcCOG_wd) * Matrix.CreateFromQuaternion(worldOrientation) * Matrix.CreateTranslation(-dcCOG_wd) * Matrix.CreateScale(worldScale) * Matrix.CreateTranslation(basePosition - dcCOG_wd);
        }

        /// <summary>
        /// Angles are in radians: Y is yaw, X is pitch and Z is roll. The matrix rotates first,
        /// then scales, then translates to basePosition.
        /// </summary>
        public void Update(Vector3 basePosition, Vector3 worldOrientation, float worldScale, bool useCorrection)
        {
            this.worldScale = worldScale;
            useCorrection = false;

            if (useCorrection)
                world = Matrix.CreateTranslation(correction) * Matrix.CreateFromYawPitchRoll(worldOrientation.Y, worldOrientation.X, worldOrientation.Z) * Matrix.CreateScale(worldScale) * Matrix.CreateTranslation(basePosition);
            else
                world = Matrix.CreateFromYawPitchRoll(worldOrientation.Y, worldOrientation.X, worldOrientation.Z) * Matrix.CreateScale(worldScale) * Matrix.CreateTranslation(basePosition);
        }

        /// <summary>
        /// Places this object at set setNo relative to basePosition. It keeps the scale from the
        /// last Update, which is 1 if Update has not run.
        /// </summary>
        public void UseCoordinateSet(Vector3 basePosition, int setNo)
        {
            this.Update(basePosition + positions[setNo], orientations[setNo], worldScale, true);
        }

        /// <summary>
        /// Returns the same position that UseCoordinateSet places the object at, without any
        /// rotation.
        /// </summary>
        public Vector3 GetADFTarget(Vector3 basePosition, int setNo)
        {
            return (basePosition + positions[setNo]);
        }

        /// <summary>
        /// Copies 4 bytes so that BitConverter reads them as little-endian: they are copied
        /// unchanged on a little-endian host and reversed otherwise. target needs at least 4 bytes,
        /// and startIndex + 3 must lie inside source.
        /// </summary>
        private void ConvertBytes(ref byte[] source, int startIndex, ref byte[] target)
        {
            if (BitConverter.IsLittleEndian)
            {
                target[0] = source[startIndex];
                target[1] = source[startIndex + 1];
                target[2] = source[startIndex + 2];
                target[3] = source[startIndex + 3];
            }
            else
            {
                target[3] = source[startIndex];
                target[2] = source[startIndex + 1];
                target[1] = source[startIndex + 2];
                target[0] = source[startIndex + 3];
            }
        }
    }
}
