/*
 * Starts the example the way a host would. It builds the environment from the RecipeFolder and
 * LogFolder app settings and passes it, with RecipeName, to VisionEnv. It then makes sure a model
 * item exists for that recipe before the window is built and shown.
 */
using System.Configuration;
using System.Windows;
using Aurora;
using VisionCommon;

namespace VisionUI.Example
{
    /// <summary>Does the host program's part: sets up the environment and shows the module's menus.</summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var settings = ConfigurationManager.AppSettings;
            var env = new AuroraEnvironment(settings["RecipeFolder"], settings["LogFolder"]);
            string recipeName = settings["RecipeName"];
            VisionEnv.Setup(env, recipeName);
            // ModelItem returns null when no file is saved under this recipe and key, or when no
            // type is registered for the key. In that case, the current VisionDef is written so
            // the window always has a model to load.
            if (env.ModelManager.ModelItem(recipeName, VisionKeys.VisionRecipeKey) == null)
            {
                env.ModelManager.SaveModelItem(recipeName, VisionKeys.VisionRecipeKey, VisionRecipeManager.VisionDef);
            }
            var window = new MainWindow(env, recipeName);
            VisionUI.Pattern.ForceOkHandlerFactory.Register();
            window.Show();
        }
    }
}
