/*
 * Converts a base bone's keyframes into a separate translation track. Each keyframe of the base
 * bone gets a new keyframe on the target bone at the same frame, carrying the base location
 * rotated by the inverse of the base rotation. The base location is then zeroed, and every listed
 * bone keyed on that same frame has that offset, turned by its own rotation, taken away from its
 * location. Finally the new keyframes are appended to the motion array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MikuMikuDance.Motion.Motion2;

namespace MikuMikuDance.Motion.BaseBoneProcess
{
    /// <summary>
    /// 基底ボーン関係のプロセス
    /// </summary>
    public static class BaseProcessor
    {
        /// <summary>
        /// 基底ボーンに関係するボーンの回転値を、移動値に変換します
        /// </summary>
        /// <param name="motion">モーション情報</param>
        /// <param name="baseBoneName">基底ボーンの名前</param>
        /// <param name="EffectedBoneNames">計算対象のボーン名</param>
        /// <param name="transBoneName">ボーンをつける先</param>
        public static void Process( MMDMotion2 motion, string baseBoneName , string[] EffectedBoneNames , string transBoneName )
        {
            // New keyframes are collected here and appended only after the scan, so the loops
            // never visit them.
            List<MotionData> newMotionData = new List<MotionData>();

            for ( int i = 0 ; i < motion.Motions.Length ; i++ )
            {
                if ( motion.Motions[ i ].BoneName == baseBoneName )
                {
                    MotionData newData = new MotionData();
                    newMotionData.Add( newData );

                    newData.BoneName = transBoneName;
                    newData.FrameNo = motion.Motions[ i ].FrameNo;

                    // Copies the interpolation bytes element by element, so the new keyframe keeps
                    // the base keyframe's curves.
                    for ( int j = 0 ; j < newData.Interpolation.Length ; j++ )
                    {
                        for ( int k = 0 ; k < newData.Interpolation[ j ].Length ; k++ )
                        {
                            for ( int l = 0 ; l < newData.Interpolation[ j ][ k ].Length ; l++ )
                            {
                                newData.Interpolation[ j ][ k ][ l ] = motion.Motions[ i ].Interpolation[ j ][ k ][ l ];
                            }
                        }
                    }

                    // Zeroes x, y, z and w, then sets w to 1, which gives the identity quaternion:
                    // the target bone only moves and does not rotate.
                    Array.Clear( newData.Quatanion , 0 , 4 );
                    newData.Quatanion[ 3 ] = 1;

                    Quaternion rot = new Quaternion( motion.Motions[ i ].Quatanion[ 0 ] , motion.Motions[ i ].Quatanion[ 1 ] , motion.Motions[ i ].Quatanion[ 2 ] , motion.Motions[ i ].Quatanion[ 3 ] );
                    Vector3 loc = new Vector3( motion.Motions[ i ].Location[ 0 ] , motion.Motions[ i ].Location[ 1 ] , motion.Motions[ i ].Location[ 2 ] );
                    // Example: with an identity base rotation and location (0,5,0), newLocation is
                    // also (0,5,0).
                    rot = Quaternion.Inverse( rot );
                    
                    Vector3 newLocation;

                    Vector3.Transform( ref loc , ref rot , out newLocation );

                    newData.Location[ 0 ] = newLocation.X;
                    newData.Location[ 1 ] = newLocation.Y;
                    newData.Location[ 2 ] = newLocation.Z;

                    // The base keyframe keeps its rotation but no longer moves, because the offset
                    // now lives on the target bone.
                    Array.Clear( motion.Motions[ i ].Location ,0 , 3 );

                    for ( int j = 0 ; j < motion.Motions.Length ; j++ )
                    {
                        // The base bone is skipped here even if its name is also in
                        // EffectedBoneNames.
                        if ( motion.Motions[ j ].FrameNo == motion.Motions[ i ].FrameNo && motion.Motions[ j ].BoneName != baseBoneName )
                        {
                            foreach ( string Name in EffectedBoneNames )
                            {
                                if ( motion.Motions[ j ].BoneName == Name )
                                {
                                    rot = new Quaternion( motion.Motions[ j ].Quatanion[ 0 ] , motion.Motions[ j ].Quatanion[ 1 ] , motion.Motions[ j ].Quatanion[ 2 ] , motion.Motions[ j ].Quatanion[ 3 ] );

                                    Vector3 vec;

                                    // Continuing the example: a listed bone with identity rotation
                                    // at (1,5,0) ends up at (1,0,0).
                                    Vector3.Transform( ref newLocation , ref rot , out vec );

                                    motion.Motions[ j ].Location[ 0 ] -= vec.X;
                                    motion.Motions[ j ].Location[ 1 ] -= vec.Y;
                                    motion.Motions[ j ].Location[ 2 ] -= vec.Z;

                                    for ( int k = 0 ; k < 3 ; k++ )
                                    {
                                        for ( int l = 0 ; l < 4 ; l++ )
                                        {
                                            // Averages the first interpolation table with the
                                            // base's, using integer division: 21 and 40 give 30.
                                            motion.Motions[ j ].Interpolation[ 0 ][ l ][ k ] = ( byte )( ( motion.Motions[ j ].Interpolation[ 0 ][ l ][ k ] + motion.Motions[ i ].Interpolation[ 0 ][ l ][ k ] ) / 2 );
                                        }
                                    }

                                    // The bone already matched, so the remaining names are not
                                    // checked.
                                    break;
                                }
                            }


                        }


                    }

                }
            }

            //データ追加
            {
                int Originalcount = motion.Motions.Length;
                // The new keyframes go after the original entries, in the order the base keyframes
                // were found.
                Array.Resize<MotionData>( ref motion.m_Motions , motion.m_Motions.Length + newMotionData.Count );
                Array.Copy( newMotionData.ToArray() , 0 , motion.Motions , Originalcount , newMotionData.Count );
            }

        }
    }
}
