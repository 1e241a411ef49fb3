/*
 * Maps each play mode to its last sector number and last chapter number, and derives the largest
 * of each across every PlayMode value. The two Max methods enumerate the enum at runtime and call
 * the per-mode methods. A new enum value therefore has to be added to both switches, or it reaches
 * the asserting default and contributes 0.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;

namespace CryingSuns{
    public static class PlayModeExtensions{
       public static int GetLastSectorNumber(this PlayMode _mode){
            switch(_mode){
                case PlayMode.Normal:
                case PlayMode.Beta:
                    return 3;

                case PlayMode.Demo:
                    return 2;

                default:
                    Assert.IsTrue(false,"Unhandled play mode value "+_mode);
                    return 0;
            }
        }

        public static int GetLastChapterNumber(this PlayMode _mode){
            switch(_mode){
                case PlayMode.Beta:
                    return 1;

                case PlayMode.Demo:
                    return 1;

                case PlayMode.Normal:
                    return 6;

                default:
                    Assert.IsTrue(false,"Unhandled play mode value "+_mode);
                    return 0;
            }
        }

        /// <summary>
        /// Starts at 0 and keeps a running maximum; over the handled modes the sector numbers give
        /// max(3, 3, 2) = 3.
        /// </summary>
        public static int GetMaxSectorNumber(){
            Array values = Enum.GetValues(typeof(PlayMode));
            int val=0;
            foreach(PlayMode mode in values){
                val = Mathf.Max(val, mode.GetLastSectorNumber());
            }
            return val;
        }

        /// <summary>
        /// Over the handled modes the chapter numbers give max(6, 1, 1) = 6.
        /// </summary>
        public static int GetMaxChapterNumber(){
            Array values = Enum.GetValues(typeof(PlayMode));
            int val=0;
            foreach(PlayMode mode in values){
                val = Mathf.Max(val, mode.GetLastChapterNumber());
            }
            return val;
        }
    }
}
