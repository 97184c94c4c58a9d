// Stand-in for the program's calibration sequence (VisionSequence.Setup), simulating an ideal
// machine: it moves to each plan point and announces it on CALIBRATION_SUB_SEQ_LOG_UPDATE, then
// measures for each camera of the subsystem the pixel size and rotation its FOVs' recipe holds and
// the theta origin of the calibration recipe. Stopped, it reports a null Param.
using System;
using System.Linq;
using System.Threading;
using Aurora;
using Aurora.Api;
using VisionCommon;

namespace VisionSequence.Setup
{
    public class CalSequence : SequenceBase
    {
        /// <summary>The time the stage takes to reach a plan point and the camera to grab.</summary>
        const int StepTimeMs = 20;

        public CalSequence() : base(VisionKeys.CalSeqKey) { }

        /// <summary>Registers the sequence under its key, as the program's controller does.</summary>
        public static void Register(AuroraEnvironment env)
        {
            env.SequenceEntry[VisionKeys.CalSeqKey] = new CalSequence();
        }

        protected override object Run(object param, CancellationToken token)
        {
            var calParams = (CalSeqParams)param;
            foreach (var planItem in calParams.PlanItems)
            {
                token.WaitHandle.WaitOne(StepTimeMs);
                token.ThrowIfCancellationRequested();
                Publish(Name, VisionEventId.CALIBRATION_SUB_SEQ_LOG_UPDATE, planItem);
            }

            var result = new CalCalculateResultParams();
            var fovRecipes = VisionRecipeManager.GetFovRecipes(VisionRecipeManager.GetFovInfos(calParams.SubSysInfo));
            var thetaOrigin = VisionRecipeManager.GetThetaOrigin(calParams.SubSysInfo);
            foreach (var camId in VisionRecipeManager.GetCamIds(fovRecipes))
            {
                var calFovRecipe = fovRecipes.First(f => f.CamRecipe.CamId == camId).CalFovRecipe;
                result.Results.Add(new CalCalculateResult
                {
                    CamId = camId,
                    ErrorRot = (Angle)calFovRecipe.ErrRotationX.Clone(),
                    PixelSizeX = calFovRecipe.PixelSize.X,
                    PixelSizeY = calFovRecipe.PixelSize.Y,
                    ThetaOrigin = (StaticPoint)thetaOrigin.Clone()
                });
            }
            return result;
        }

        protected override void OnStopped(Action<SequenceActionResult> onCompleted)
        {
            onCompleted?.Invoke(new SequenceActionResult(null));
        }
    }
}
