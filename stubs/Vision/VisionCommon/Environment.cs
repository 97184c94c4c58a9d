// Stand-in for the program's vision environment (VisionCommon): the keys and event ids, the
// settings file, the current VisionDef and the recipe queries, the recipe file writer, and the
// camera device with its config.
using System;
using System.IO;
using System.Xml.Serialization;
using Aurora;
using Aurora.Api;
using Aurora.Api.Devices;

namespace VisionCommon
{
    public static partial class VisionKeys
    {
        public const string Title = "Vision";
        public const string VisionRecipeKey = "VisionRecipe";
    }

    public static partial class VisionEventId
    {
        public const string RECIPE_UPDATE = "VISION_RECIPE_UPDATE";
        public const string RECIPE_ACTIVATED = "VISION_RECIPE_ACTIVATED";

        public static IObservable<EventMessage> GetRecipeUpdateObservable() => VisionEnv.AuroraEnv.EventObservable.AsObservable(RECIPE_UPDATE);
        public static IObservable<EventMessage> GetRecipeActivatedObservable() => VisionEnv.AuroraEnv.EventObservable.AsObservable(RECIPE_ACTIVATED);
    }

    public static partial class VisionEnv
    {
        public static IAuroraEnvironment AuroraEnv { get; private set; }

        /// <summary>
        /// Sets up the vision side of the environment, as the program's controller does: the
        /// recipe item type, the settings, the current recipe (an empty one when none is saved yet)
        /// and a camera device for each camera the recipe names.
        /// </summary>
        public static void Setup(AuroraEnvironment env, string recipeName)
        {
            AuroraEnv = env;
            AuroraApplicationExtension.Environment = env;
            env.RegisterItemType(VisionKeys.VisionRecipeKey, typeof(VisionDef));
            VisionSettingManager.Load(Path.Combine(env.RecipeFolder, VisionSettingManager.FileName));
            VisionRecipeManager.RecipeName = recipeName;
            VisionRecipeManager.VisionDef = env.ModelManager.ModelItem(recipeName, VisionKeys.VisionRecipeKey) as VisionDef ?? new VisionDef();
            foreach (eCamId camId in VisionRecipeManager.GetCamIds(VisionRecipeManager.GetFovRecipes(VisionRecipeManager.GetFovInfos())))
            {
                if (env.DeviceManager[camId.ToString()] == null)
                {
                    env.DeviceManager.Add(new CameraBase(camId.ToString()), new CamConfig());
                }
            }
            SetupSequences(env);
        }

        static partial void SetupSequences(AuroraEnvironment env);
    }

    public partial class VisionSetting
    {
        public eCoordUnit CoordUnit { get; set; } = eCoordUnit.Micro;
        public bool UseCamPattern { get; set; }
        public int SetPopupMonitor { get; set; }
    }

    public static class VisionSettingManager
    {
        public const string FileName = "VisionSetting.xml";

        public static VisionSetting VisionSetting { get; private set; } = new VisionSetting();

        /// <summary>Reads the settings file; without one the defaults stay.</summary>
        public static void Load(string path)
        {
            VisionSetting = new VisionSetting();
            if (File.Exists(path))
            {
                using var stream = File.OpenRead(path);
                VisionSetting = (VisionSetting)new XmlSerializer(typeof(VisionSetting)).Deserialize(stream);
            }
        }
    }

    public static class RecipeFileManager
    {
        /// <summary>Writes the current VisionDef under its name and announces the update.</summary>
        public static void SaveVisionRecipe()
        {
            VisionEnv.AuroraEnv.ModelManager.SaveModelItem(VisionRecipeManager.RecipeName, VisionKeys.VisionRecipeKey, VisionRecipeManager.VisionDef);
            VisionEnv.AuroraEnv.EventPublisher.Publish(new EventMessage(VisionKeys.Title, VisionEventId.RECIPE_UPDATE, VisionRecipeManager.VisionDef));
        }
    }

    public interface IUpdateRecipe
    {
        void RefreshVisionRecipes();
        void UpdateRecipeFromFile();
        void UpdateRecipeFromUI();
    }

    public class SetupDirection
    {
        public int RotationX { get; set; }
        public eFlipY FlipY { get; set; } = eFlipY.Normal;
    }

    public class CamConfig : DeviceConfig
    {
        public SetupDirection SetupDirection { get; set; } = new SetupDirection();
    }

    /// <summary>A camera device stand-in: an id, an image size and a live flag.</summary>
    public partial class CameraBase : DeviceBase
    {
        public CameraBase(string id) : base(id) { }

        public int ImageWidth { get; set; } = 2448;
        public int ImageHeight { get; set; } = 2048;
        public bool IsLive { get; set; }
    }
}
