// Stand-in for the program's light controller hub (VisionLight): the light channels wired to each
// camera, read from the settings file LightConfig.xml in the recipe folder (none when it is missing).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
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
        public const string FileName = "LightConfig.xml";

        public static LightHub Instance { get; } = new LightHub();

        /// <summary>The lights of the camera in the order the settings list them, or null when none are set.</summary>
        public List<LightConfigInfo> GetLightConfigInfo(eCamId camId)
        {
            string path = Path.Combine(VisionEnv.AuroraEnv.RecipeFolder, FileName);
            if (!File.Exists(path))
            {
                return null;
            }
            using var stream = File.OpenRead(path);
            var all = (List<LightConfigInfo>)new XmlSerializer(typeof(List<LightConfigInfo>)).Deserialize(stream);
            var lights = all.Where(l => l.CamId == camId).ToList();
            return lights.Count == 0 ? null : lights;
        }
    }
}
