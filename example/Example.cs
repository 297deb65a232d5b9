/*
 * Builds a three-bone motion with keys at frames 0 and 10, runs the base-bone process on it with
 * one dependent bone, then prints every resulting key.
 */
#:project ../src/Motion.csproj
using System;
using MikuMikuDance.Motion.BaseBoneProcess;
using MikuMikuDance.Motion.Motion2;

// Copies exactly three location values and four rotation values into the arrays the new key
// already holds, so shorter inputs make Array.Copy throw.
MotionData Key( string bone , uint frame , float[] location , float[] rotation )
{
    MotionData key = new MotionData();
    key.BoneName = bone;
    key.FrameNo = frame;
    Array.Copy( location , key.Location , 3 );
    Array.Copy( rotation , key.Quatanion , 4 );
    return key;
}

// (0, half, 0, half) is a quarter turn about Y in x, y, z, w order.
float half = ( float )Math.Sqrt( 0.5 );
MMDMotion2 motion = new MMDMotion2();
motion.m_Motions = new[] {
    Key( "base" , 0 , new float[] { 1 , 2 , 3 } , new float[] { 0 , 0 , 0 , 1 } ),
    Key( "base" , 10 , new float[] { 1 , 0 , 0 } , new float[] { 0 , half , 0 , half } ),
    Key( "dep" , 10 , new float[] { 5 , 5 , 5 } , new float[] { half , 0 , 0 , half } ),
    Key( "other" , 10 , new float[] { 7 , 8 , 9 } , new float[] { 0 , 0 , 0 , 1 } ),
};

BaseProcessor.Process( motion , "base" , new[] { "dep" } , "target" );

// Process appends target keys, so this lists more keys than were built.
foreach ( MotionData key in motion.Motions )
{
    Console.WriteLine( "{0,-6} frame {1,3}  location ({2})  rotation ({3})" , key.BoneName , key.FrameNo , string.Join( ", " , key.Location ) , string.Join( ", " , key.Quatanion ) );
}
