using System;

namespace NorbeVel.PP_SDK
{
    /// <summary>
    /// data[0] coordinate system, data[1] posture bits, data[2..8] the seven axes, data[9] tool number.
    /// </summary>
    public class RobotPosition
    {
        public enum CoordSys { Pulse, Base, Robot, User }

        /// <summary>
        /// Seven pairs: 2i with bit i of data[1] clear, 2i+1 with it set.
        /// </summary>
        public enum Posture
        {
            Front, Back,
            Upper, Lower,
            NoFlip, Flip,
            RBelow180, RFrom180,
            TBelow180, TFrom180,
            SBelow180, SFrom180,
            EBelow180, EFrom180
        }

        public int[] data = new int[10];

        public RobotPosition()
        {
        }

        public RobotPosition(CoordSys coord)
        {
            data[0] = (int)coord;
        }

        public CoordSys CoordSystem
        {
            get { return (CoordSys)data[0]; }
        }

        public byte ToolNo
        {
            get { return (byte)data[9]; }
            set { data[9] = value; }
        }

        public int UsrCoordNo { get; set; }

        public void SetPosture(Posture posture)
        {
            int bit = 1 << ((int)posture / 2);
            if ((int)posture % 2 == 0)
                data[1] &= ~bit;
            else
                data[1] |= bit;
        }

        public void MakePulsePos(int[] pos, byte toolNo)
        {
            data = new int[10];
            Array.Copy(pos, 0, data, 2, 7);
            ToolNo = toolNo;
        }
    }
}
