// Stand-in for the program's controller registering the setup sequences (autofocus, center tuning,
// static and dynamic vision repeat) in the sequence registry under their VisionKeys.
using Aurora;
using VisionCommon;

namespace VisionSequence.Setup
{
    public static class SetupSequences
    {
        public static void Register(AuroraEnvironment env)
        {
            env.SequenceEntry[VisionKeys.AutoFocusSeqKey] = new AutoFocusSequence();
            env.SequenceEntry[VisionKeys.CenterTuningSeqKey] = new CenterTuningSequence();
            env.SequenceEntry[VisionKeys.VisionRepeatSeqKey] = new VisionRepeatSequence(false);
            env.SequenceEntry[VisionKeys.VisionRepeatDynamicSeqKey] = new VisionRepeatSequence(true);
        }
    }
}
