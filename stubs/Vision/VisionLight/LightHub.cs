// Stand-in for the program's light controller hub (VisionLight): the light channels wired to each
// camera, read from the settings file (VisionSetting.LightConfigInfos; none when it lists none).
using System.Collections.Generic;
using System.Linq;
using VisionCommon;

namespace VisionLight
{
    public class ChConfig
    {
        public int Ch { get; set; }
    }

    public class LightConfigInfo
    {
        public eCamId CamId { get; set; }
        public eLightId LightId { get; set; }
        public ChConfig ChConfig { get; set; } = new ChConfig();
    }

    public class LightHub
    {
        public static LightHub Instance { get; } = new LightHub();

        /// <summary>The lights of the camera in the order the settings list them, or null when none are set.</summary>
        public List<LightConfigInfo> GetLightConfigInfo(eCamId camId)
        {
            var lights = VisionSettingManager.VisionSetting.LightConfigInfos.Where(l => l.CamId == camId).ToList();
            return lights.Count == 0 ? null : lights;
        }
    }
}

namespace VisionCommon
{
    public partial class VisionSetting
    {
        /// <summary>The light channels of each camera, in the order a pattern's light parameters use them.</summary>
        public List<VisionLight.LightConfigInfo> LightConfigInfos { get; set; } = new List<VisionLight.LightConfigInfo>();
    }
}
