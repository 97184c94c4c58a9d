/*
 * Builds the example's only window. A recipe menu model loads the named recipe, and its vision
 * definition is copied into VisionRecipeManager.VisionDef. Each menu view goes into its own tab,
 * with one extra layout tab per camera. A Save button above the tabs writes the recipe through
 * RecipeFileManager.
 */
using System.Windows;
using System.Windows.Controls;
using Aurora;
using VisionCommon;
using VisionUI.Layout;
using VisionUI.RecipeMenu;

namespace VisionUI.Example
{
    /// <summary>One window whose tabs hold the module's menus, with the host's Save.</summary>
    public class MainWindow : Window
    {
        readonly TabControl _tabs = new TabControl();

        public MainWindow(AuroraEnvironment env, string recipeName)
        {
            Title = "VisionUI example - " + recipeName;
            Width = 1400;
            Height = 900;

            var recipeMenu = new UCVisionRecipeMenuModel(env);
            recipeMenu.OnChanged(recipeName);
            // VisionDef is taken from the loaded recipe before any tab below is created, so every
            // view is constructed after it holds this recipe's definition.
            VisionRecipeManager.VisionDef = recipeMenu.SelectedVisionDef;

            var save = new Button { Content = "Save recipe", Margin = new Thickness(4), HorizontalAlignment = HorizontalAlignment.Left };
            save.Click += (s, e) =>
            {
                // PreSaved decides whether the save goes ahead. Only when it returns true is the
                // edited definition copied into VisionDef and written. A refused save leaves
                // VisionDef and the saved recipe unchanged.
                if (recipeMenu.PreSaved(recipeName))
                {
                    VisionRecipeManager.VisionDef = recipeMenu.SelectedVisionDef;
                    RecipeFileManager.SaveVisionRecipe();
                }
            };

            AddTab("Recipe", new UCVisionRecipeMenuView { DataContext = recipeMenu });
            AddTab("FOV patterns", new VisionUI.Pattern.SubMenuFovPatternRegistrationView());
            AddTab("Camera patterns", new VisionUI.Pattern.SubMenuCamPatternRegistrationView());
            AddTab("BCR log", new VisionUI.Pattern.SubMenuBcrLogView());
            AddTab("Main camera", new VisionUI.Camera.SubMenuMainCamWindow());
            AddTab("Process test", new VisionUI.ProcTest.SubMenuProcTestView());
            AddTab("Align", new VisionUI.Aligner.SubMenuAlignView());
            AddTab("Attach inspection", new VisionUI.Inspector.SubMenuAttachInspView());
            AddTab("Calibration", new VisionUI.Setup.SubMenuCalView());
            AddTab("Autofocus", new VisionUI.Setup.SubMenuAutoFocusView());
            AddTab("Center tuning", new VisionUI.Setup.SubMenuCenterTuningView());
            AddTab("Vision repeat", new VisionUI.Setup.SubMenuVisionRepeatView());
            // The camera list is read once, in this constructor. A camera added to the recipe
            // later gets a layout tab only when a new window is built.
            foreach (var camId in VisionRecipeManager.GetCamIds(VisionRecipeManager.GetFovRecipes(VisionRecipeManager.GetFovInfos())))
            {
                AddTab("Layout " + camId, new CamLayoutSettingView { DataContext = new CamLayoutSettingViewModel(camId.ToString()) });
            }

            // Save is docked to the top. _tabs is added last, so with the DockPanel's default
            // LastChildFill it fills the remaining space.
            var root = new DockPanel();
            DockPanel.SetDock(save, Dock.Top);
            root.Children.Add(save);
            root.Children.Add(_tabs);
            Content = root;
        }

        /// <summary>
        /// Tabs are appended in call order, so the order of the AddTab calls above is the order of
        /// the tabs on screen.
        /// </summary>
        void AddTab(string header, object content) => _tabs.Items.Add(new TabItem { Header = header, Content = content });
    }
}
