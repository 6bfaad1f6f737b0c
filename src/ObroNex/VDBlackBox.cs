/*
 * Records numeric flight channels into fixed-size circular float buffers and dumps them as a
 * space-separated text table. BBList preallocates 300000 zero entries and overwrites them in a
 * ring as Add is called. VDBlackBox holds 36 such buffers as public fields: time, velocity,
 * per-surface Cl and AoA values, and control deflections. When Active is true, ReleaseBlackBox
 * writes a header row and then one row per buffer slot. Each buffer keeps its own write position,
 * so rows only line up if every channel is added to once per sample.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ObroNex
{
    /// <summary>
    /// Ring buffer whose list is filled to Maximum in the constructor, so Add can assign by index
    /// without ever growing the list.
    /// </summary>
    public class BBList
    {
        public List<float> _List = new List<float>();
        /// <summary>
        /// Add indexes the list up to Maximum - 1, so Maximum must not exceed the list's count
        /// after construction.
        /// </summary>
        public int Maximum = 300000;

        public BBList()
        {
            // Pre-filling with 0.0f means slots that were never written read back as zeros in a
            // dump.
            for (int i = 0; i < Maximum; i++)
            {
                _List.Add(0.0f);
            }
        }

        /// <summary>
        /// Next slot to write. The constructor's loop variable only shadows this field, so the
        /// field still starts at 0.
        /// </summary>
        private int i = 0;

        public void Add(float value)
        {
            // Wrap-around example with Maximum 300000: the 300001st call finds i == 300000, resets
            // it to 0, overwrites the oldest value in slot 0 and leaves i at 1.
            if (i == Maximum) i = 0;

            _List[i] = value;
            i++;
        }
    }

    /// <summary>
    /// Each instance allocates 36 buffers of 300000 floats when it is built, whether or not Active
    /// is ever set.
    /// </summary>
    public class VDBlackBox
    {
        public void ReleaseBlackBox()
        {
            // Nothing is written unless Active is true.
            if (Active == true)
            {
                // Constructing a StreamWriter from a path creates the file, or overwrites an
                // existing one, at this fixed absolute location.
                System.IO.StreamWriter file = new System.IO.StreamWriter(@"D:\ExampleStudio\Projects\FlightAdventure_GettingDirty\BlackBox\BB.txt");
                // Column names follow the same order as the values written in each row, and the
                // header ends with a newline.
                file.Write("Time Velocity ");
                file.Write("RWTipCl RWAileronCl RWFlapCl RWFuselageCl RWTipAoA RWAileronAoA  RWFlapAoA RWFuselageAoA ");
                file.Write("LWTipCl LWAileronCl LWFlapCl LWFuselageCl LWTipAoa LWAileronAoA  LWFlapAoA LWFuselageAoA ");
                file.Write("RudderTipCl RudderFuselageCl RudderTipAoA RudderFuselageAoA ");
                file.Write("RElevatorTipCl RElevatorFuselageCl RElevatorTipAoA RElevatorFuselageAoA ");
                file.Write("LElevatorTipCl LElevatorFuselageCl LElevatorTipAoA LElevatorFuselageAoA ");
                file.Write("RudderDeflection  ElevatorDeflection  RWFlapDeflection  LWFlapDeflection  RWAileronDeflection LWAileronDeflection\n");

                // The row count comes from RWAileronAoA.Maximum, and slot i is read from every
                // channel, so all buffers need at least that many entries. Rows follow slot order,
                // not time order: after a wrap, slot 0 holds a newer sample than the last slot.
                for (int i = 0; i < RWAileronAoA.Maximum;i++)
                {
                    // F3 prints three decimals using the current culture, so the decimal separator
                    // can be a comma. Values are separated by single spaces.
                    file.Write(Time._List[i].ToString("F3") + " ");
                    file.Write(Velocity._List[i].ToString("F3") + " ");

                    file.Write(RWTipCl._List[i].ToString("F3") + " ");
                    file.Write(RWAileronCl._List[i].ToString("F3") + " ");
                    file.Write(RWFlapCl._List[i].ToString("F3") + " ");
                    file.Write(RWFuselageCl._List[i].ToString("F3") + " ");

                    file.Write(RWTipAoA._List[i].ToString("F3") + " ");
                    file.Write(RWAileronAoA._List[i].ToString("F3") + " ");
                    file.Write(RWFlapAoA._List[i].ToString("F3") + " ");
                    file.Write(RWFuselageAoA._List[i].ToString("F3") + " ");



                    file.Write(LWTipCl._List[i].ToString("F3") + " ");
                    file.Write(LWAileronCl._List[i].ToString("F3") + " ");
                    file.Write(LWFlapCl._List[i].ToString("F3") + " ");
                    file.Write(LWFuselageCl._List[i].ToString("F3") + " ");

                    file.Write(LWTipAoA._List[i].ToString("F3") + " ");
                    file.Write(LWAileronAoA._List[i].ToString("F3") + " ");
                    file.Write(LWFlapAoA._List[i].ToString("F3") + " ");
                    file.Write(LWFuselageAoA._List[i].ToString("F3") + " ");

                    
                    file.Write(RudderTipCl._List[i].ToString("F3") + " ");
                    file.Write(RudderFuselageCl._List[i].ToString("F3") + " ");

                    file.Write(RudderTipAoA._List[i].ToString("F3") + " ");
                    file.Write(RudderFuselageAoA._List[i].ToString("F3") + " ");

                    
                    file.Write(RElevatorTipCl._List[i].ToString("F3") + " ");
                    file.Write(RElevatorFuselageCl._List[i].ToString("F3") + " ");

                    file.Write(RElevatorTipAoA._List[i].ToString("F3") + " ");
                    file.Write(RElevatorFuselageAoA._List[i].ToString("F3") + " ");

                    
                    file.Write(LElevatorTipCl._List[i].ToString("F3") + " ");
                    file.Write(LElevatorFuselageCl._List[i].ToString("F3") + " ");

                    file.Write(LElevatorTipAoA._List[i].ToString("F3") + " ");
                    file.Write(LElevatorFuselageAoA._List[i].ToString("F3") + " ");

                    file.Write(RudderDeflection._List[i].ToString("F3") + " ");
                    file.Write(ElevatorDeflection._List[i].ToString("F3") + " ");
                    
                    file.Write(RWFlapDeflection._List[i].ToString("F3") + " ");
                    file.Write(LWFlapDeflection._List[i].ToString("F3") + " ");
                    file.Write(RWAileronDeflection._List[i].ToString("F3") + " ");
                    // The last column ends the row with a newline instead of a space.
                    file.Write(LWAileronDeflection._List[i].ToString("F3") + "\n");
                }

                // Close flushes the buffered text to the file and releases it.
                file.Close();
            }
        }

        /// <summary>
        /// Field initializers run when the object is built, even though these fields are declared
        /// after the method that reads them.
        /// </summary>
        public BBList RWTipCl = new BBList();
        public BBList RWAileronCl = new BBList();
        public BBList RWFlapCl = new BBList();
        public BBList RWFuselageCl = new BBList();

        public BBList RWTipAoA = new BBList();
        public BBList RWAileronAoA = new BBList();
        public BBList RWFlapAoA = new BBList();
        public BBList RWFuselageAoA = new BBList();

        //LW
        public BBList LWTipCl = new BBList();
        public BBList LWAileronCl = new BBList();
        public BBList LWFlapCl = new BBList();
        public BBList LWFuselageCl = new BBList();

        public BBList LWTipAoA = new BBList();
        public BBList LWAileronAoA = new BBList();
        public BBList LWFlapAoA = new BBList();
        public BBList LWFuselageAoA = new BBList();

        //Rudder
        public BBList RudderFuselageCl = new BBList();
        public BBList RudderTipCl = new BBList();

        public BBList RudderFuselageAoA = new BBList();
        public BBList RudderTipAoA = new BBList();

        //RE
        public BBList RElevatorFuselageCl = new BBList();
        public BBList RElevatorTipCl = new BBList();

        public BBList RElevatorFuselageAoA = new BBList();
        public BBList RElevatorTipAoA = new BBList();

        //LE
        public BBList LElevatorFuselageCl = new BBList();
        public BBList LElevatorTipCl = new BBList();

        public BBList LElevatorFuselageAoA = new BBList();
        public BBList LElevatorTipAoA = new BBList();

        //Controls
        public BBList RudderDeflection = new BBList();
        public BBList ElevatorDeflection = new BBList();
        public BBList RWFlapDeflection = new BBList();
        public BBList LWFlapDeflection = new BBList();
        public BBList RWAileronDeflection = new BBList();
        public BBList LWAileronDeflection = new BBList();

        public BBList Time = new BBList();
        public BBList Velocity = new BBList();

        /// <summary>
        /// Gates only the dump. Add records into the buffers whether or not this is set.
        /// </summary>
        public Boolean Active = false;

    }

}
