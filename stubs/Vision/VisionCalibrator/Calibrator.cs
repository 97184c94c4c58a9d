// Stand-in for the program's calibrator (VisionCalibrator): the calibrator of a FOV answers from the
// subsystem's calibration recipe; CalibratorManager keeps one calibrator per FOV.
using System.Collections.Generic;
using VisionCommon;

namespace VisionCalibrator
{
    public class Calibrator
    {
        public Calibrator(FovInfo fovInfo)
        {
            FovInfo = fovInfo;
        }

        public FovInfo FovInfo { get; }

        /// <summary>Whether the static frame's Y is mirrored, from the calibration recipe.</summary>
        public eFlipY GetFlipY() => VisionRecipeManager.GetCalRecipe(FovInfo).CoordSystem.IsFlipY ? eFlipY.Flip : eFlipY.Normal;

        /// <summary>
        /// The FOV recipe handed over after a reload; the calibrator reads the recipe manager, so
        /// it keeps nothing.
        /// </summary>
        public void RefreshFovRecipe(FovRecipe fovRecipe)
        {
        }
    }

    public static class CalibratorManager
    {
        static readonly Dictionary<string, Calibrator> _Calibrators = new Dictionary<string, Calibrator>();

        /// <summary>The calibrator of this FOV, made on first use.</summary>
        public static Calibrator GetCalibrator(FovInfo fovInfo)
        {
            lock (_Calibrators)
            {
                if (!_Calibrators.TryGetValue(fovInfo.GetKey(), out Calibrator calibrator))
                {
                    calibrator = new Calibrator(fovInfo);
                    _Calibrators[fovInfo.GetKey()] = calibrator;
                }
                return calibrator;
            }
        }
    }
}
