/*
 * Gives each test a throwaway Aurora environment in its own temporary folder, optionally saving a
 * supplied VisionDef under model "Test", then runs VisionEnv.Setup and deletes the folder on
 * dispose.
 */
using System;
using System.IO;
using Aurora;
using VisionCommon;

namespace VisionUI.Tests
{
    /// <summary>A fresh environment over a temporary recipe and log folder, set up as the start does.</summary>
    public sealed class TestEnvironment : IDisposable
    {
        public TestEnvironment(VisionDef def = null)
        {
            // The "N" format gives a dash-free GUID, so every instance gets its own folder.
            Folder = Path.Combine(Path.GetTempPath(), "VisionUI.Tests", Guid.NewGuid().ToString("N"));
            Env = new AuroraEnvironment(Path.Combine(Folder, "Recipe"), Path.Combine(Folder, "Log"));
            if (def != null)
            {
                // Registering and saving happen before VisionEnv.Setup, which receives the same
                // "Test" name.
                Env.RegisterItemType(VisionKeys.VisionRecipeKey, typeof(VisionDef));
                Env.ModelManager.SaveModelItem("Test", VisionKeys.VisionRecipeKey, def);
            }
            VisionEnv.Setup(Env, "Test");
        }

        public string Folder { get; }
        public AuroraEnvironment Env { get; }

        public void Dispose()
        {
            // Only IOException is swallowed; other exceptions still propagate.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
