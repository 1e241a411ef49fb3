/*
 * Holds relative weights for refuelling zero to three fuel units and turns them into the highest
 * reachable amount, an expected amount, or a seeded random roll. The weights need not sum to 100,
 * because the average divides by their total and the roll scales by it.
 */
using System;
using CryingSuns.Tools;
using UnityEngine.Assertions;

namespace CryingSuns
{    
    [Serializable]
    public struct RefuelPercents{
        public float zeroFuelPercent;
        public float oneFuelPercent;
        public float twoFuelPercent;
        public float threeFuelPercent;

        public float TotalWeight{
            get=>zeroFuelPercent+oneFuelPercent+twoFuelPercent+threeFuelPercent;
        }

        /// <summary>
        /// Checks from three downward and returns the largest amount with a positive weight, or 0
        /// if none has one.
        /// </summary>
        public int MaxPossible{
            get{
                if(threeFuelPercent>0){
                    return 3;
                }
                
                if(twoFuelPercent>0){
                    return 2;
                }

                if(oneFuelPercent>0){
                    return 1;
                }

                return 0;
            }
        }

        /// <summary>
        /// Computes a weighted mean of the amounts. With weights 10, 20, 30 and 40 it gives (20 +
        /// 60 + 120) / 100 = 2.0, or 2.1 when zero outcomes count as one. All-zero weights give
        /// 0/0, which is NaN.
        /// </summary>
        public float ComputeAverageRefuel(bool _convertZeroToOne=false){
            float result = oneFuelPercent*1 + twoFuelPercent*2 + threeFuelPercent*3 ;
            if(_convertZeroToOne){
                result+= zeroFuelPercent*1;
            }
            return result/TotalWeight;
        }

        /// <summary>
        /// Scales _randomizer.Value by the total weight and walks the cumulative thresholds using
        /// &lt;=, so a value exactly on a boundary takes the lower amount. With weights 10, 20, 30
        /// and 40, a scaled value of 25 passes 10 but not 30 and returns 1.
        /// </summary>
        public int RollFuel(SeededRandomizer _randomizer){
            float totalWeight = zeroFuelPercent+oneFuelPercent+twoFuelPercent+threeFuelPercent;
            float val=_randomizer.Value*totalWeight;
            if(val<=zeroFuelPercent){
                return 0;
            }
            else if(val <= zeroFuelPercent+oneFuelPercent){
                return 1;
            }
            else if(val <= zeroFuelPercent+oneFuelPercent+twoFuelPercent){
                return 2;
            }
            else if(val <= zeroFuelPercent+oneFuelPercent+twoFuelPercent+threeFuelPercent){
                return 3;
            }

            Assert.IsTrue(false,"RefuelPercents roll should be returned before: "+val+" > "+totalWeight);
            return 0;
        }

    }
}
