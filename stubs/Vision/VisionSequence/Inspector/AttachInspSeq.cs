// Stand-in for the program's attach inspection sequence (VisionSequence.Inspector), simulating an
// ideal machine: each FOV of the attach recipe measures an attached part of exactly the specified
// width and height. A run publishes each FOV's result, writes the log rows and hands all results
// to onCompleted.
using System;
using System.Collections.Generic;
using System.Threading;
using Aurora;
using VisionCommon;
using VisionInspector;

namespace VisionSequence.Inspector
{
    public class AttachInspSeqParams_C2_F4_MV : SeqParamsBase
    {
        public AttachInspSeqParams_C2_F4_MV(SubSysInfo subSysInfo, object requester, eDisplayType displayType)
            : base(subSysInfo, displayType, eSeqMode.Auto) { }
    }

    public class AttachInspResultAll
    {
        public List<AttachInspResult> AttachInspResults { get; set; } = new List<AttachInspResult>();
    }

    public class AttachInspSeq : SequenceBase
    {
        public AttachInspSeq(string name) : base(name) { }

        protected override object Run(object param, CancellationToken token)
        {
            var seqParams = (SeqParamsBase)param;
            SubSysInfo subSysInfo = seqParams.SubSysInfo;
            var resultAll = new AttachInspResultAll();
            foreach (AttachInspParam inspParam in VisionRecipeManager.GetAttachInspRecipe(subSysInfo).AttachInspParams)
            {
                token.ThrowIfCancellationRequested();
                double measureW = inspParam.SpecW, measureH = inspParam.SpecH;
                var result = new AttachInspResult
                {
                    FovId = inspParam.FovId,
                    DisplayType = seqParams.DisplayType,
                    MeasureW = measureW,
                    SpecW = inspParam.SpecW,
                    ErrW = measureW - inspParam.SpecW,
                    MeasureH = measureH,
                    SpecH = inspParam.SpecH,
                    ErrH = measureH - inspParam.SpecH
                };
                // ErrW and ErrH are always 0 here, so a FOV is NG only when one of its error
                // ranges is negative.
                result.InspStatus = Math.Abs(result.ErrW) <= inspParam.ErrRangeW && Math.Abs(result.ErrH) <= inspParam.ErrRangeH ? InspStatus.GOOD : InspStatus.NG;
                resultAll.AttachInspResults.Add(result);
                new CsvManager().SaveCsv(subSysInfo, AttachInspResultItemManager.GetAttachInspResultItem(subSysInfo, result), eSaveDataType.Raw);
                Publish(subSysInfo.GetKey(), VisionEventId.UPDATE_ATTACH_INSP_RESULT, result);
            }
            return resultAll;
        }
    }

    public static class AttachInspSequences
    {
        /// <summary>Registers one attach inspection sequence per attach FOV type.</summary>
        public static void Register(AuroraEnvironment env)
        {
            foreach (eAttachInspFovType fovType in Enum.GetValues(typeof(eAttachInspFovType)))
            {
                string name = string.Format(VisionKeys.AttachInspSeqKey, fovType);
                env.SequenceEntry[name] = new AttachInspSeq(name);
            }
        }
    }
}
