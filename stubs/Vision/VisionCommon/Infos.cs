// Stand-in for the program's recipe addresses (VisionCommon): unit, subsystem, FOV and align infos
// that name a place in the current VisionDef.
using System;

namespace VisionCommon
{
    public class UnitInfo
    {
        public UnitInfo(eUnitId unitId, string unitName)
        {
            UnitId = unitId;
            UnitName = unitName;
        }

        public eUnitId UnitId { get; }
        public string UnitName { get; }
        public override string ToString() => UnitName;
    }

    public class SubSysInfo : UnitInfo
    {
        public SubSysInfo(eUnitId unitId, eSubSysId subSysId, string unitName, string subSysName) : base(unitId, unitName)
        {
            SubSysId = subSysId;
            SubSysName = subSysName;
        }

        public eSubSysId SubSysId { get; }
        public string SubSysName { get; }

        public string GetKey() => $"{UnitId}_{SubSysId}";
        public override bool Equals(object obj) => obj is SubSysInfo other && other.GetType() == GetType() && other.GetKey() == GetKey();
        public override int GetHashCode() => GetKey().GetHashCode();
        public override string ToString() => $"{UnitName} / {SubSysName}";
    }

    public class FovInfo : SubSysInfo
    {
        public FovInfo(SubSysInfo subSysInfo, eFovId fovId, string fovName)
            : base(subSysInfo.UnitId, subSysInfo.SubSysId, subSysInfo.UnitName, subSysInfo.SubSysName)
        {
            FovId = fovId;
            FovName = fovName;
        }

        public eFovId FovId { get; }
        public string FovName { get; }

        public SubSysInfo ToSubSysInfo() => new SubSysInfo(UnitId, SubSysId, UnitName, SubSysName);
        public new string GetKey() => $"{UnitId}_{SubSysId}_{FovId}";
        public override bool Equals(object obj) => obj is FovInfo other && other.GetKey() == GetKey();
        public override int GetHashCode() => GetKey().GetHashCode();
        public override string ToString() => FovName;
    }

    public class AlignInfo : SubSysInfo
    {
        public AlignInfo(SubSysInfo subSysInfo, eAlignId alignId, string alignName)
            : base(subSysInfo.UnitId, subSysInfo.SubSysId, subSysInfo.UnitName, subSysInfo.SubSysName)
        {
            AlignId = alignId;
            AlignName = alignName;
        }

        public eAlignId AlignId { get; }
        public string AlignName { get; }

        public SubSysInfo ToSubSysInfo() => new SubSysInfo(UnitId, SubSysId, UnitName, SubSysName);
        public new string GetKey() => $"{UnitId}_{SubSysId}_{AlignId}";
        public override bool Equals(object obj) => obj is AlignInfo other && other.GetKey() == GetKey();
        public override int GetHashCode() => GetKey().GetHashCode();
        public override string ToString() => AlignName;
    }
}
