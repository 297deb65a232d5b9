namespace MikuMikuDance.Motion.Motion2
{
    /// <summary>
    /// One bone key of a motion
    /// </summary>
    public class MotionData
    {
        public string BoneName;
        public uint FrameNo;
        /// <summary>x, y, z</summary>
        public float[] Location = new float[ 3 ];
        /// <summary>x, y, z, w</summary>
        public float[] Quatanion = new float[ 4 ];
        /// <summary>[row][x1, y1, x2, y2][X, Y, Z, rotation]</summary>
        public byte[][][] Interpolation = new byte[ 4 ][][];

        public MotionData()
        {
            for ( int i = 0 ; i < 4 ; i++ )
            {
                Interpolation[ i ] = new byte[ 4 ][];
                for ( int j = 0 ; j < 4 ; j++ )
                {
                    Interpolation[ i ][ j ] = new byte[ 4 ];
                }
            }
        }
    }

    /// <summary>
    /// A motion: its bone keys
    /// </summary>
    public class MMDMotion2
    {
        public MotionData[] m_Motions;

        /// <summary>
        /// The keys; the same array as m_Motions
        /// </summary>
        public MotionData[] Motions { get { return m_Motions; } }
    }
}
