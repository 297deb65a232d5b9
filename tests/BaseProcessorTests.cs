/*
 * Checks the base-bone process on hand-built motions. The base bone's offsets move onto new target
 * keys, and dependent keys at the same frame are corrected by the rotated offset. A duplicate
 * dependent name is applied once, and an unknown base bone changes nothing. Each key gets a single
 * interpolation byte throughout, so the assertions can tell which source key a copied or rewritten
 * curve came from.
 */
using System;
using System.Linq;
using MikuMikuDance.Motion.BaseBoneProcess;
using MikuMikuDance.Motion.Motion2;
using Xunit;

public class BaseProcessorTests
{
    static readonly float Half = ( float )Math.Sqrt( 0.5 );

    /// <summary>
    /// Fills every interpolation byte with one value; the three levels are rows, points and
    /// channels, four of each as the first test reads them.
    /// </summary>
    static MotionData Key( string bone , uint frame , float[] location , float[] rotation , byte interpolation )
    {
        MotionData key = new MotionData();
        key.BoneName = bone;
        key.FrameNo = frame;
        Array.Copy( location , key.Location , 3 );
        Array.Copy( rotation , key.Quatanion , 4 );
        foreach ( byte[][] row in key.Interpolation )
        {
            foreach ( byte[] point in row )
            {
                Array.Fill( point , interpolation );
            }
        }
        return key;
    }

    /// <summary>
    /// Compares to five decimal places, because rotating by the square root of one half leaves
    /// float rounding.
    /// </summary>
    static void AssertValues( float[] expected , float[] actual )
    {
        Assert.Equal( expected.Length , actual.Length );
        for ( int i = 0 ; i < expected.Length ; i++ )
        {
            Assert.Equal( expected[ i ] , actual[ i ] , 5 );
        }
    }

    /// <summary>
    /// Key copies these values into each key rather than storing the array itself.
    /// </summary>
    static float[] Identity = { 0 , 0 , 0 , 1 };

    [Fact]
    public void MovesBaseOffsetsToTargetAndCorrectsDependentKeys()
    {
        float[] turnY = { 0 , Half , 0 , Half };
        float[] turnX = { Half , 0 , 0 , Half };
        MMDMotion2 motion = new MMDMotion2();
        // Keys are not sorted by frame or bone; the indexes below show that existing keys keep
        // their positions and the new keys are appended at the end.
        motion.m_Motions = new[] {
            Key( "base" , 0 , new float[] { 1 , 2 , 3 } , Identity , 50 ),
            Key( "dep" , 10 , new float[] { 5 , 5 , 5 } , turnX , 20 ),
            Key( "base" , 10 , new float[] { 1 , 0 , 0 } , turnY , 107 ),
            Key( "other" , 10 , new float[] { 7 , 8 , 9 } , turnY , 30 ),
            Key( "dep" , 20 , new float[] { 4 , 4 , 4 } , Identity , 20 ),
        };

        BaseProcessor.Process( motion , "base" , new[] { "dep" } , "target" );

        // Five keys plus one target key for each base key, at frames 0 and 10.
        Assert.Equal( 7 , motion.Motions.Length );
        MotionData first = motion.Motions[ 5 ], second = motion.Motions[ 6 ];
        Assert.Equal( ( "target" , 0u ) , ( first.BoneName , first.FrameNo ) );
        Assert.Equal( ( "target" , 10u ) , ( second.BoneName , second.FrameNo ) );
        AssertValues( Identity , first.Quatanion );
        AssertValues( Identity , second.Quatanion );
        AssertValues( new float[] { 1 , 2 , 3 } , first.Location );
        // (1,0,0) turned by the inverse of a quarter turn about Y
        AssertValues( new float[] { 0 , 0 , 1 } , second.Location );
        // Each target key takes the interpolation of the base key at its frame: 50 for frame 0 and
        // 107 for frame 10.
        Assert.All( first.Interpolation.SelectMany( r => r ).SelectMany( p => p ) , b => Assert.Equal( 50 , b ) );
        Assert.All( second.Interpolation.SelectMany( r => r ).SelectMany( p => p ) , b => Assert.Equal( 107 , b ) );

        // Base keys lose their location but keep their rotation.
        AssertValues( new float[ 3 ] , motion.Motions[ 0 ].Location );
        AssertValues( new float[ 3 ] , motion.Motions[ 2 ].Location );
        AssertValues( turnY , motion.Motions[ 2 ].Quatanion );

        // The key at frame 10 shares a frame with a base key, so it is corrected; the frame 20 key
        // checked below has no base key and stays as it was.
        MotionData dep = motion.Motions[ 1 ];
        // (0,0,1) turned a quarter about X is (0,-1,0); subtracted from (5,5,5)
        AssertValues( new float[] { 5 , 6 , 5 } , dep.Location );
        AssertValues( turnX , dep.Quatanion );
        for ( int row = 0 ; row < 4 ; row++ )
        {
            for ( int point = 0 ; point < 4 ; point++ )
            {
                for ( int channel = 0 ; channel < 4 ; channel++ )
                {
                    // Only the first three channels of row 0 change, to 63; everything else keeps
                    // 20.
                    Assert.Equal( row == 0 && channel < 3 ? 63 : 20 , dep.Interpolation[ row ][ point ][ channel ] );
                }
            }
        }

        AssertValues( new float[] { 4 , 4 , 4 } , motion.Motions[ 4 ].Location );
        // A bone missing from the dependent list keeps its location.
        AssertValues( new float[] { 7 , 8 , 9 } , motion.Motions[ 3 ].Location );
    }

    [Fact]
    public void DependentBoneListedTwiceIsCorrectedOnce()
    {
        MMDMotion2 motion = new MMDMotion2();
        motion.m_Motions = new[] {
            Key( "base" , 0 , new float[] { 1 , 2 , 3 } , Identity , 107 ),
            Key( "dep" , 0 , new float[ 3 ] , Identity , 20 ),
        };

        // With identity rotations the offset is not turned, so (0,0,0) minus (1,2,3) gives
        // (-1,-2,-3) rather than (-2,-4,-6).
        BaseProcessor.Process( motion , "base" , new[] { "dep" , "dep" } , "target" );

        AssertValues( new float[] { -1 , -2 , -3 } , motion.Motions[ 1 ].Location );
    }

    [Fact]
    public void UnknownBaseBoneLeavesMotionAsItWas()
    {
        MMDMotion2 motion = new MMDMotion2();
        motion.m_Motions = new[] {
            Key( "base" , 0 , new float[] { 1 , 2 , 3 } , Identity , 107 ),
            Key( "dep" , 0 , new float[] { 4 , 5 , 6 } , Identity , 20 ),
        };

        // A base bone name with no keys adds no target keys and leaves the dependent key
        // unchanged.
        BaseProcessor.Process( motion , "none" , new[] { "dep" } , "target" );

        Assert.Equal( 2 , motion.Motions.Length );
        AssertValues( new float[] { 1 , 2 , 3 } , motion.Motions[ 0 ].Location );
        AssertValues( new float[] { 4 , 5 , 6 } , motion.Motions[ 1 ].Location );
    }
}
