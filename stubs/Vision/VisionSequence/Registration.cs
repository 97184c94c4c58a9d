// Stand-in for the program's controller: registers the simulated sequences in SequenceEntry under
// their VisionKeys when the environment is set up.
using Aurora;

namespace VisionCommon
{
    public static partial class VisionEnv
    {
        static partial void SetupSequences(AuroraEnvironment env)
        {
            VisionSequence.Setup.CalSequence.Register(env);
            VisionSequence.Setup.SetupSequences.Register(env);
            VisionSequence.Pattern.PatternSequences.Register(env);
            VisionSequence.Aligner.AlignSequences.Register(env);
            VisionSequence.Inspector.AttachInspSequences.Register(env);
        }
    }
}
