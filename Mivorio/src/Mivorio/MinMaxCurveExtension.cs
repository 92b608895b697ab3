/*
 * Estimates a high value for a particle system MinMaxCurve, scaled by the caller's multiplier.
 * Constant modes use the constant or the upper constant, and curve modes use the highest key value
 * times the curve's own multiplier. Any other mode gives zero.
 */
using System.Linq;
using UnityEngine;

namespace Mivorio
{
    public static class MinMaxCurveExtension
    {
        public static float GetRoughlyMax(this ParticleSystem.MinMaxCurve minMaxCurve, float multiplier)
        {
            if (minMaxCurve.mode == ParticleSystemCurveMode.Constant)
            {
                return minMaxCurve.constant * multiplier;
            }
            else if (minMaxCurve.mode == ParticleSystemCurveMode.TwoConstants)
            {
                return minMaxCurve.constantMax * multiplier;
            }
            else if (minMaxCurve.mode == ParticleSystemCurveMode.Curve)
            {
                // Only key values are compared, not points between keys, which is why the result
                // is rough. A curve with no keys makes Max throw.
                return minMaxCurve.curve.keys.Max(k => k.value) * minMaxCurve.curveMultiplier * multiplier;
            }
            else if (minMaxCurve.mode == ParticleSystemCurveMode.TwoCurves)
            {
                return minMaxCurve.curveMax.keys.Max(k => k.value) * minMaxCurve.curveMultiplier * multiplier;
            }
            return 0;
        }
    }
}
