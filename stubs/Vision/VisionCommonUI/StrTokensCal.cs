// Stand-in for the program's message texts of the calibration screen (VisionCommonUI.Resources).
namespace VisionCommonUI.Resources
{
    public static partial class StrTokens
    {
        public const string MSG_Q_ConfirmRunCalibration = "Start the calibration? The stage will move.";
        public const string MSG_E_CalSeqStop = "The calibration was stopped.";
        public const string MSG_E_CalCalculationStop = "The calibration measured nothing: the subsystem has no camera.";
        public const string MSG_S_ConfirmSaveCalData = "Save the new calibration values?";
    }
}
