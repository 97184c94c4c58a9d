// Stand-in for the program's common enums (VisionCommon). Where callers spell one value two ways,
// both names carry the same value; the second spelling is left out of XML so that each value
// has one name there.
using System.Xml.Serialization;

namespace VisionCommon
{
    public enum eUnitId { unit_1, unit_2, unit_3, unit_4, unit_5, unit_6, unit_7, unit_8, unit_9, unit_10 }

    public enum eSubSysId
    {
        subsys_1, subsys_2, subsys_3, subsys_4, subsys_5, subsys_6, subsys_7, subsys_8, subsys_9, subsys_10,
        subsys_11, subsys_12, subsys_13, subsys_14, subsys_15, subsys_16, subsys_17, subsys_18, subsys_19, subsys_20
    }

    public enum eSubSysType { FOV, ALIGN, [XmlIgnore] Align = ALIGN, Saligner, HW, Light, CALIBRATION }

    public enum eFovId
    {
        None = -1,
        [XmlIgnore] Undefined = None,
        fov_1 = 0, fov_2, fov_3, fov_4, Align_5, Align_6,
        CENTER = 10,
        ALL_FOV = 99
    }

    public enum eAlignId { align_1, align_2, align_3, align_4, align_5 }

    public enum eFovUiPos { Pos_1, Pos_2, Pos_3, Pos_4, Pos_5, Pos_6, Pos_7, Pos_8 }

    public enum eCamId { cam_1, cam_2, cam_3, cam_4, cam_5, cam_6, cam_7, cam_8 }

    public enum eLightId { light_1, light_2, light_3, light_4, light_5, light_6, light_7, light_8 }

    /// <summary>Positive and Negative are signs; X and Y name an axis.</summary>
    public enum eDirection { Positive = 1, Negative = -1, X = 2, Y = 3 }

    public enum eDisplayType { Undefined, Default, Display1, View, Edge, Fail, PatternRegistration, SETUP, SETUP_MANUAL, AutoFocus, VisionRepeat }

    /// <summary>value % 4 is the number of quarter turns, value / 4 whether Y is flipped.</summary>
    public enum eCoordSysType { cst0, cst1, cst2, cst3, cst4, cst5, cst6, cst7 }

    /// <summary>Used as a sign: Normal keeps Y, Flip mirrors it.</summary>
    public enum eFlipY { Normal = 1, Flip = -1 }

    public enum eFovCoordPos { LT, RT, RB, LB }

    public enum eStaticCenterType { Left_Top, Center }

    public enum eMoveObject { Stage, Image }

    public enum eCoordUnit { Micro, [XmlIgnore] Um = Micro, [XmlIgnore] um = Micro, Milli }

    public enum eColor { RED, [XmlIgnore] Red = RED, BLUE, Magenta, White, Green, Yellow }

    public enum eCALIBRATOR { OK = 0, CFOV_SELECTFOV_NOT_INITIALIZED = -1001 }
}
