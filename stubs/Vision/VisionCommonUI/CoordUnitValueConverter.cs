// Stand-in for the program's coordinate-unit formatting (VisionCommonUI.CoordUnitValueConverter):
// a length kept in microns shown in the unit the vision settings name.
using System.Globalization;
using VisionCommon;

namespace VisionCommonUI
{
    public static class CoordUnitValueConverter
    {
        /// <summary>The length (µm) in µm or, with CoordUnit Milli, in mm, with its unit.</summary>
        public static string GetCoordUnitString(double micro) =>
            VisionSettingManager.VisionSetting.CoordUnit == eCoordUnit.Milli
                ? MathUtil.ConvertUnitMicroToMilli(micro).ToString("0.######", CultureInfo.InvariantCulture) + " mm"
                : micro.ToString("0.###", CultureInfo.InvariantCulture) + " um";
    }
}
