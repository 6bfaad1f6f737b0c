/*
 * Holds the mass, box dimensions, two positions and five scalar parameters of one element, and
 * packs them into or unpacks them from a byte buffer as fifteen 4-byte floats. GetBytes and
 * SetBytes walk the same fixed field order, so a record written by one is read back by the other
 * at the same index. Both return 60, the record length, which a caller can add to index to step to
 * the next record. Byte order is that of BitConverter on the running machine, so writer and reader
 * must share it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ObroNex
{
    public class ADElementData
    {
        /// <summary>
        /// These are fields, not properties, so SetBytes can assign X, Y and Z on the stored
        /// Vector3 struct in place.
        /// </summary>
        public Vector3 vDesignCoordinates_ac = new Vector3();
        public Vector3 vDCAerodynamicCenter_ac = new Vector3();

        public float fMass = 0;
        public float fAngleOfIncidence = 0;
        public float fDihedralAngle = 0;
        public float fChordlength = 0;
        public float dReferenceSurface = 0;
        public float Span = 0;

        public float DimensionX = 0;
        public float DimensionY = 0;
        public float DimensionZ = 0;

        /// <summary>
        /// Counts the record size as four leading floats for mass and three dimensions (16), two
        /// vectors at 12 each, and five trailing floats (20), giving 60 bytes.
        /// </summary>
        public int GetNumberOfBytes()
        {
            int i = 4 * 4;
            i += 4 * 3;
            i += 4 * 3;
            i += 4 * 5;
            return i;
        }

        /// <summary>
        /// Writes the record starting at index. The buffer must have at least index + 60 bytes, or
        /// CopyTo throws after the earlier fields were already written.
        /// </summary>
        public int GetBytes(ref byte[] b, int index)
        {
            BitConverter.GetBytes(fMass).CopyTo(b, index);
            int IndexOffset = 4;

            BitConverter.GetBytes(DimensionX).CopyTo(b, index + IndexOffset);
            IndexOffset += 4;

            BitConverter.GetBytes(DimensionY).CopyTo(b, index + IndexOffset);
            IndexOffset += 4;

            BitConverter.GetBytes(DimensionZ).CopyTo(b, index + IndexOffset);
            IndexOffset += 4;

            BitConverter.GetBytes(vDesignCoordinates_ac.X).CopyTo(b, index + IndexOffset);
            IndexOffset += 4;
            BitConverter.GetBytes(vDesignCoordinates_ac.Y).CopyTo(b, index + IndexOffset);
            IndexOffset += 4;
            BitConverter.GetBytes(vDesignCoordinates_ac.Z).CopyTo(b, index + IndexOffset);
            IndexOffset += 4;

            BitConverter.GetBytes(vDCAerodynamicCenter_ac.X).CopyTo(b, index + IndexOffset);
            IndexOffset += 4;
            BitConverter.GetBytes(vDCAerodynamicCenter_ac.Y).CopyTo(b, index + IndexOffset);
            IndexOffset += 4;
            BitConverter.GetBytes(vDCAerodynamicCenter_ac.Z).CopyTo(b, index + IndexOffset);
            IndexOffset += 4;

            BitConverter.GetBytes(fAngleOfIncidence).CopyTo(b, index + IndexOffset);
            IndexOffset += 4;
            BitConverter.GetBytes(fDihedralAngle).CopyTo(b, index + IndexOffset);
            IndexOffset += 4;
            BitConverter.GetBytes(fChordlength).CopyTo(b, index + IndexOffset);
            IndexOffset += 4;
            BitConverter.GetBytes(dReferenceSurface).CopyTo(b, index + IndexOffset);
            IndexOffset += 4;
            BitConverter.GetBytes(Span).CopyTo(b, index + IndexOffset);
            IndexOffset += 4;

            // Returns the fixed size rather than IndexOffset; both are 60 here, so they must be
            // kept in step if a field is added.
            return GetNumberOfBytes();
        }

        /// <summary>
        /// Reads back in exactly the order GetBytes writes; changing one order without the other
        /// shifts every later field by 4 bytes.
        /// </summary>
        public int SetBytes(ref byte[] b, int index)
        {
            fMass = BitConverter.ToSingle(b, index);
            int Offset = 4;

            DimensionX = BitConverter.ToSingle(b, index + Offset);
            Offset += 4;
            DimensionY = BitConverter.ToSingle(b, index + Offset);
            Offset += 4;
            DimensionZ = BitConverter.ToSingle(b, index + Offset);
            Offset += 4;

            vDesignCoordinates_ac.X = BitConverter.ToSingle(b, index + Offset);
            Offset += 4;
            vDesignCoordinates_ac.Y = BitConverter.ToSingle(b, index + Offset);
            Offset += 4;
            vDesignCoordinates_ac.Z = BitConverter.ToSingle(b, index + Offset);
            Offset += 4;

            vDCAerodynamicCenter_ac.X = BitConverter.ToSingle(b, index + Offset);
            Offset += 4;
            vDCAerodynamicCenter_ac.Y = BitConverter.ToSingle(b, index + Offset);
            Offset += 4;
            vDCAerodynamicCenter_ac.Z = BitConverter.ToSingle(b, index + Offset);
            Offset += 4;

            fAngleOfIncidence = BitConverter.ToSingle(b, index + Offset);
            Offset += 4;
            fDihedralAngle = BitConverter.ToSingle(b, index + Offset);
            Offset += 4;
            fChordlength = BitConverter.ToSingle(b, index + Offset);
            Offset += 4;
            dReferenceSurface = BitConverter.ToSingle(b, index + Offset);
            Offset += 4;
            Span = BitConverter.ToSingle(b, index + Offset);
            Offset += 4;

            // Offset ends at 60 after fifteen reads, matching GetNumberOfBytes.
            return Offset;
        }
    }
}
