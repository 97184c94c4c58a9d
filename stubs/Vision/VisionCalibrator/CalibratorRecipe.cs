// Stand-in for the program's calibrator (VisionCalibrator), the part the calibration screen calls:
// the FOV recipe the calibrator works from, handed over again after the recipe is reloaded.
using VisionCommon;

namespace VisionCalibrator
{
    public partial class Calibrator
    {
        /// <summary>The FOV recipe this calibrator works from.</summary>
        public FovRecipe FovRecipe { get; private set; }

        public void RefreshFovRecipe(FovRecipe fovRecipe)
        {
            FovRecipe = fovRecipe;
        }
    }
}
