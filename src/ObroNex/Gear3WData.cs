using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Security.Cryptography;
using Microsoft.Xna.Framework;

namespace ObroNex
{
	/// <summary>
	/// Design Coordinates of Linear Landing Gear. Linear Landing Gear describes the arrangement of the wheels in a single row of left main gear, righ main gear and center / tail gear or nose gear.
	/// </summary>
    public class Gear3WData
    {
		/// <summary>
		/// the left wheel center in aircraft body coordinate frame in design coordinates, measuable from outside the aircraft using a spatial microscope
		/// </summary>
		public Vector3 vDesignCoordinatesWheelLeft_ac;
		/// <summary>
		/// the right wheel center in aircraft body coordinate frame in design coordinates, measuable from outside the aircraft using a spatial microscope
		/// </summary>
		public Vector3 vDesignCoordinatesWheelRight_ac;
		/// <summary>
		/// the center wheel center in aircraft body coordinate frame in design coordinates, measuable from outside the aircraft using a spatial microscope
		/// </summary>
		public Vector3 vDesignCoordinatesWheelCenter_ac;

		/// <summary>
		/// the left wheel radius
		/// </summary>
		public float RadiusWheelLeft;
		/// <summary>
		/// the right wheel radius
		/// </summary>
		public float RadiusWheelRight;
		/// <summary>
		/// the center wheel radius
		/// </summary>
		public float RadiusWheelCenter;
		
		/// <summary>
		/// the left wheel mass
		/// </summary>
		public float MassWheelLeft;
		/// <summary>
		/// the right wheel mass
		/// </summary>
		public float MassWheelRight;
		/// <summary>
		/// the center wheel mass
		/// </summary>
		public float MassWheelCenter;

		/// <summary>
		/// the left wheel width (across machine X-axes)
		/// </summary>
		public float WidthWheelLeft;
		/// <summary>
		/// the right wheel width (across machine X-axes)
		/// </summary>
		public float WidthWheelRight;
		/// <summary>
		/// the center wheel width (across machine X-axes)
		/// </summary>
		public float WidthWheelCenter;

		/// <summary>
		/// the left wheel shock absorber upper attachement in design coordinates, measurable from outside the aircraft using a spatial microscope
		/// </summary>
		public Vector3 vDCShockAbsorberWheelLeftUpper_ac;
		/// <summary>
		/// the left wheel shock absorber lower attachement in design coordinates, measurable from outside the aircraft using a spatial microscope
		/// </summary>
		public Vector3 vDCShockAbsorberWheelLeftLower_ac;
		/// <summary>
		/// the right wheel shock absorber upper attachement in design coordinates, measurable from outside the aircraft using a spatial microscope
		/// </summary>
		public Vector3 vDCShockAbsorberWheelRightUpper_ac;
		/// <summary>
		/// the right wheel shock absorber lower attachement in design coordinates, measurable from outside the aircraft using a spatial microscope
		/// </summary>
		public Vector3 vDCShockAbsorberWheelRightLower_ac;
		/// <summary>
		/// the center wheel shock absorber upper attachement in design coordinates, measurable from outside the aircraft using a spatial microscope
		/// </summary>
		public Vector3 vDCShockAbsorberWheelCenterUpper_ac;
		/// <summary>
		/// the center wheel shock absorber lower attachement in design coordinates, measurable from outside the aircraft using a spatial microscope
		/// </summary>
		public Vector3 vDCShockAbsorberWheelCenterLower_ac;
		#region socket binary data exchange helper functions
		
		#region retrieve number of bytes

		/// <summary>
		/// Size of the packed form: 36 float fields of 4 bytes each, so 36 + 36 + 72 = 144 bytes.
		/// It must match the fields written by GetBytes and read by SetBytes.
		/// </summary>
		public int GetNumberOfBytes()
		{
			int naBytes = (4 * 9); // 3 3D vectors of 3 floats each

			naBytes +=  (4 * 9); // 9 floats for 3 wheels (radius, width, weight)
			
			naBytes +=(4 * 18); // 6 shock absorber attachments of 3 floats each

			return naBytes; // 4 * 9 + 4 * 9 + 4 * 18
		}
		#endregion

		#region load to binary

		/// <summary>
		/// retrieving the Gear3W data binary stream ready for being transmitted via socket; return will be the number of bytes written
		/// </summary>
		/// <param name="b"></param>
		/// <param name="index"></param>
		/// <returns></returns>
		public int GetBytes(ref byte[] b, int index)
		{
			// Floats are written in the machine's native byte order by BitConverter. The reader
			// must use the same order and the same field sequence as SetBytes.
			BitConverter.GetBytes(vDesignCoordinatesWheelLeft_ac.X).CopyTo(b, index);
			int x = 4;

			BitConverter.GetBytes(vDesignCoordinatesWheelLeft_ac.Y).CopyTo(b, index + x);
			x += 4;
			
			BitConverter.GetBytes(vDesignCoordinatesWheelLeft_ac.Z).CopyTo(b, index + x);
			x += 4;

			BitConverter.GetBytes(vDesignCoordinatesWheelRight_ac.X).CopyTo(b, index + x);
			x += 4;
			
			BitConverter.GetBytes(vDesignCoordinatesWheelRight_ac.Y).CopyTo(b, index + x);
			x += 4;
			
			BitConverter.GetBytes(vDesignCoordinatesWheelRight_ac.Z).CopyTo(b, index + x);
			x += 4;

			BitConverter.GetBytes(vDesignCoordinatesWheelCenter_ac.X).CopyTo(b, index + x);
			x += 4;
			
			BitConverter.GetBytes(vDesignCoordinatesWheelCenter_ac.Y).CopyTo(b, index + x);
			x += 4;
			
			BitConverter.GetBytes(vDesignCoordinatesWheelCenter_ac.Z).CopyTo(b, index + x);
			x += 4;

			// The scalars are grouped by kind (radii, then masses, then widths), each as left,
			// right, center. SetBytes reads them in the same order.
			BitConverter.GetBytes(RadiusWheelLeft).CopyTo(b, index + x);
			x += 4;
			BitConverter.GetBytes(RadiusWheelRight).CopyTo(b, index + x);
			x += 4;
			BitConverter.GetBytes(RadiusWheelCenter).CopyTo(b, index + x);
			x += 4;

			BitConverter.GetBytes(MassWheelLeft).CopyTo(b, index + x);
			x += 4;
			BitConverter.GetBytes(MassWheelRight).CopyTo(b, index + x);
			x += 4;
			BitConverter.GetBytes(MassWheelCenter).CopyTo(b, index + x);
			x += 4;

			BitConverter.GetBytes(WidthWheelLeft).CopyTo(b, index + x);
			x += 4;
			BitConverter.GetBytes(WidthWheelRight).CopyTo(b, index + x);
			x += 4;
			BitConverter.GetBytes(WidthWheelCenter).CopyTo(b, index + x);
			x += 4;

			BitConverter.GetBytes(vDCShockAbsorberWheelLeftUpper_ac.X).CopyTo(b, index + x);
			x += 4;
			BitConverter.GetBytes(vDCShockAbsorberWheelLeftUpper_ac.Y).CopyTo(b, index + x);
			x += 4;
			BitConverter.GetBytes(vDCShockAbsorberWheelLeftUpper_ac.Z).CopyTo(b, index + x);
			x += 4;

			BitConverter.GetBytes(vDCShockAbsorberWheelLeftLower_ac.X).CopyTo(b, index + x);
			x += 4;
			BitConverter.GetBytes(vDCShockAbsorberWheelLeftLower_ac.Y).CopyTo(b, index + x);
			x += 4;
			BitConverter.GetBytes(vDCShockAbsorberWheelLeftLower_ac.Z).CopyTo(b, index + x);
			x += 4;

			BitConverter.GetBytes(vDCShockAbsorberWheelRightUpper_ac.X).CopyTo(b, index + x);
			x += 4;
			BitConverter.GetBytes(vDCShockAbsorberWheelRightUpper_ac.Y).CopyTo(b, index + x);
			x += 4;
			BitConverter.GetBytes(vDCShockAbsorberWheelRightUpper_ac.Z).CopyTo(b, index + x);
			x += 4;

			BitConverter.GetBytes(vDCShockAbsorberWheelRightLower_ac.X).CopyTo(b, index + x);
			x += 4;
			BitConverter.GetBytes(vDCShockAbsorberWheelRightLower_ac.Y).CopyTo(b, index + x);
			x += 4;
			BitConverter.GetBytes(vDCShockAbsorberWheelRightLower_ac.Z).CopyTo(b, index + x);
			x += 4;

			BitConverter.GetBytes(vDCShockAbsorberWheelCenterUpper_ac.X).CopyTo(b, index + x);
			x += 4;
			BitConverter.GetBytes(vDCShockAbsorberWheelCenterUpper_ac.Y).CopyTo(b, index + x);
			x += 4;
			BitConverter.GetBytes(vDCShockAbsorberWheelCenterUpper_ac.Z).CopyTo(b, index + x);
			x += 4;

			BitConverter.GetBytes(vDCShockAbsorberWheelCenterLower_ac.X).CopyTo(b, index + x);
			x += 4;
			BitConverter.GetBytes(vDCShockAbsorberWheelCenterLower_ac.Y).CopyTo(b, index + x);
			x += 4;
			BitConverter.GetBytes(vDCShockAbsorberWheelCenterLower_ac.Z).CopyTo(b, index + x);
			x += 4;
					

			// Returns the fixed size (144) rather than the running offset x; both are 144 here.
			return GetNumberOfBytes();
		}
		#endregion // load to binary

		#region load from binary

		/// <summary>
		/// retrieving the Gear3W data binary stream provided in socket data buffer; return will be the number of bytes read
		/// </summary>
		/// <param name="b"></param>
		/// <param name="index"></param>
		/// <returns></returns>
		public int SetBytes(ref byte[] b, int index)
		{
			vDesignCoordinatesWheelLeft_ac.X = BitConverter.ToSingle(b, index);
			int x = 4;

			vDesignCoordinatesWheelLeft_ac.Y = BitConverter.ToSingle(b, index + x);
			x += 4;

			vDesignCoordinatesWheelLeft_ac.Z = BitConverter.ToSingle(b, index + x);
			x += 4;

			vDesignCoordinatesWheelRight_ac.X = BitConverter.ToSingle(b, index + x);
			x += 4;

			vDesignCoordinatesWheelRight_ac.Y = BitConverter.ToSingle(b, index + x);
			x += 4;

			vDesignCoordinatesWheelRight_ac.Z = BitConverter.ToSingle(b, index + x);
			x += 4;

			vDesignCoordinatesWheelCenter_ac.X = BitConverter.ToSingle(b, index + x);
			x += 4;

			vDesignCoordinatesWheelCenter_ac.Y = BitConverter.ToSingle(b, index + x);
			x += 4;

			vDesignCoordinatesWheelCenter_ac.Z = BitConverter.ToSingle(b, index + x);
			x += 4;

			RadiusWheelLeft = BitConverter.ToSingle(b, index + x);
			x += 4;

			RadiusWheelRight = BitConverter.ToSingle(b, index + x);
			x += 4;

			RadiusWheelCenter = BitConverter.ToSingle(b, index + x);
			x += 4;

			MassWheelLeft = BitConverter.ToSingle(b, index + x);
			x += 4;

			MassWheelRight = BitConverter.ToSingle(b, index + x);
			x += 4;

			MassWheelCenter = BitConverter.ToSingle(b, index + x);
			x += 4;

			WidthWheelLeft = BitConverter.ToSingle(b, index + x);
			x += 4;

			WidthWheelRight = BitConverter.ToSingle(b, index + x);
			x += 4;

			WidthWheelCenter = BitConverter.ToSingle(b, index + x);
			x += 4;

			vDCShockAbsorberWheelLeftUpper_ac.X = BitConverter.ToSingle(b, index + x);
			x += 4;

			vDCShockAbsorberWheelLeftUpper_ac.Y = BitConverter.ToSingle(b, index + x);
			x += 4;

			vDCShockAbsorberWheelLeftUpper_ac.Z = BitConverter.ToSingle(b, index + x);
			x += 4;

			vDCShockAbsorberWheelLeftLower_ac.X = BitConverter.ToSingle(b, index + x);
			x += 4;

			vDCShockAbsorberWheelLeftLower_ac.Y = BitConverter.ToSingle(b, index + x);
			x += 4;

			vDCShockAbsorberWheelLeftLower_ac.Z = BitConverter.ToSingle(b, index + x);
			x += 4;

			vDCShockAbsorberWheelRightUpper_ac.X = BitConverter.ToSingle(b, index + x);
			x += 4;

			vDCShockAbsorberWheelRightUpper_ac.Y = BitConverter.ToSingle(b, index + x);
			x += 4;

			vDCShockAbsorberWheelRightUpper_ac.Z = BitConverter.ToSingle(b, index + x);
			x += 4;

			vDCShockAbsorberWheelRightLower_ac.X = BitConverter.ToSingle(b, index + x);
			x += 4;

			vDCShockAbsorberWheelRightLower_ac.Y = BitConverter.ToSingle(b, index + x);
			x += 4;

			vDCShockAbsorberWheelRightLower_ac.Z = BitConverter.ToSingle(b, index + x);
			x += 4;

			vDCShockAbsorberWheelCenterUpper_ac.X = BitConverter.ToSingle(b, index + x);
			x += 4;

			vDCShockAbsorberWheelCenterUpper_ac.Y = BitConverter.ToSingle(b, index + x);
			x += 4;

			vDCShockAbsorberWheelCenterUpper_ac.Z = BitConverter.ToSingle(b, index + x);
			x += 4;

			vDCShockAbsorberWheelCenterLower_ac.X = BitConverter.ToSingle(b, index + x);
			x += 4;

			vDCShockAbsorberWheelCenterLower_ac.Y = BitConverter.ToSingle(b, index + x);
			x += 4;

			vDCShockAbsorberWheelCenterLower_ac.Z = BitConverter.ToSingle(b, index + x);
			x += 4;

					
			// Returns the bytes consumed (144), so the caller can advance index to the next
			// record.
			return (x);
		}
		#endregion // load from binary

		#endregion // socket binary data exchange helper functions
	}

}
