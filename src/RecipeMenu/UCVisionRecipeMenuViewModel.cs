/*
 * Three view models connect the vision recipe editor to the host's ingredient, model and recipe
 * workflows, and all three share the same base class state. Each change or reload callback reads
 * the stored item again from its manager, casts it to VisionDef into SelectedVisionDef, then calls
 * ShowInitZeroIndexValue to refresh the display. Each PreSaved hook runs CalculateCoordSystem on
 * every subsystem recipe of the selected definition, then lets StaticCoordSettingVM save and
 * passes its result back. The save-completed hooks do nothing.
 */
using Aurora;
using Aurora.Api;
using Aurora.ViewModel;
using System;
using System.Collections.Concurrent;
using System.Windows;
using VisionCommon;


namespace VisionUI.RecipeMenu
{
    /// <summary>
    /// Ingredient-side adapter; items are addressed by name under VisionKeys.VisionRecipeKey.
    /// </summary>
    public class UCVisionRecipeMenuIngredient : UCVisionRecipeMenuViewModelBase, IIngredientViewModel
    {
        public UCVisionRecipeMenuIngredient(IAuroraEnvironment aurora, bool onlyPropertyGrid = false) : base(aurora, onlyPropertyGrid)
        {
        }

        #region IIngredientViewModel

        public Boolean IsIngredientInUse(string itemName)
        {
            // Reports no ingredient as in use, whatever name is passed.
            return false;
        }

        public void OnChanged(string itemName)
        {
            // Reloading first makes the lookup below see the item as reloaded; the as cast leaves
            // SelectedVisionDef null if the item is not a VisionDef.
            _Aurora.IngredientsManager.Ingredient(VisionKeys.VisionRecipeKey).ReloadIngredient(itemName);
            // 그냥 갱신해줌
            SelectedVisionDef = _Aurora.IngredientsManager.Ingredient(VisionKeys.VisionRecipeKey).IngredientItem(itemName) as VisionDef;
            ShowInitZeroIndexValue();
        }

        public void OnSaved(string itemName)
        {
        }

        /// <summary>
        /// Walks every unit recipe and each of its subsystem recipes, so the coordinate values are
        /// filled in before any saving happens.
        /// </summary>
        public Boolean PreSaved(string itemName)
        {
            // 수동으로 Coord Setting값 넣어줌
            foreach (var UnitRecipe in SelectedVisionDef.UnitRecipes)
            {
                foreach (var SubSysRecipe in UnitRecipe.SubSysRecipes)
                {
                    CalculateCoordSystem(SubSysRecipe);
                }
            }

            // Without a StaticCoordSettingVM the hook reports success; otherwise the result of
            // SaveRecipe is returned as is.
            if(StaticCoordSettingVM != null)
            {
                return StaticCoordSettingVM.SaveRecipe();
            }

            return true;
        }

        /// <summary>
        /// Same steps as OnChanged: reload, read again, refresh.
        /// </summary>
        public void Reloaded(string itemName)
        {
            _Aurora.IngredientsManager.Ingredient(VisionKeys.VisionRecipeKey).ReloadIngredient(itemName);
            // 그냥 갱신해줌
            SelectedVisionDef = _Aurora.IngredientsManager.Ingredient(VisionKeys.VisionRecipeKey).IngredientItem(itemName) as VisionDef;
            ShowInitZeroIndexValue();
        }

        #endregion

    }

    /// <summary>
    /// Model-side adapter; items are looked up by model name through ModelManager.
    /// </summary>
    public class UCVisionRecipeMenuModel : UCVisionRecipeMenuViewModelBase, IModelViewModel
    {
        public UCVisionRecipeMenuModel(IAuroraEnvironment aurora, bool onlyPropertyGrid = false) : base(aurora, onlyPropertyGrid)
        {
        }

        #region IModelViewModel

        public Boolean CanRename(string oldName, string newName, out string errMsg)
        {
            // Rename rules come entirely from the base class.
            return base.CanRename(oldName, newName, out errMsg);
        }

        public void OnChanged(string modelName)
        {
            _Aurora.ModelManager.ReloadModelItem(modelName, VisionKeys.VisionRecipeKey);
         
            // 그냥 갱신해줌
            SelectedVisionDef = _Aurora.ModelManager.ModelItem(modelName, VisionKeys.VisionRecipeKey) as VisionDef;
            ShowInitZeroIndexValue();
        }

        public void OnSaved(string modelName)
        {
        }

        /// <summary>
        /// Same coordinate pass and StaticCoordSettingVM save as the ingredient version.
        /// </summary>
        public Boolean PreSaved(string modelName)
        {
            // 수동으로 Coord Setting값 넣어줌
            foreach (var UnitRecipe in SelectedVisionDef.UnitRecipes)
            {
                foreach (var SubSysRecipe in UnitRecipe.SubSysRecipes)
                {
                    CalculateCoordSystem(SubSysRecipe);
                }
            }


            if (StaticCoordSettingVM != null)
            {
                return StaticCoordSettingVM.SaveRecipe();
            }

            return true;
        }

        public void Reloaded(string modelName)
        {
            _Aurora.ModelManager.ReloadModelItem(modelName, VisionKeys.VisionRecipeKey);
            // 그냥 갱신해줌
            SelectedVisionDef = _Aurora.ModelManager.ModelItem(modelName, VisionKeys.VisionRecipeKey) as VisionDef;
            ShowInitZeroIndexValue();
        }

        #endregion
    }

    /// <summary>
    /// Recipe-side adapter; its callbacks carry both a numeric id and a name.
    /// </summary>
    public class UCVisionRecipeMenuRecipe : UCVisionRecipeMenuViewModelBase, IRecipeViewModel
    {
        public UCVisionRecipeMenuRecipe(IAuroraEnvironment aurora, bool onlyPropertyGrid = false) : base(aurora, onlyPropertyGrid)
        {
        }

        #region IRecipeViewModel

        public void OnChanged((Int32 id, String recipeName) recipe)
        {
            // The reload goes through ModelManager by recipe name, while the item read back comes
            // from RecipeManager by id, so both parts of the tuple are used.
            _Aurora.ModelManager.ReloadModelItem(recipe.recipeName, VisionKeys.VisionRecipeKey);

            // 그냥 갱신해줌
            SelectedVisionDef = _Aurora.RecipeManager.RecipeItem(recipe.id, VisionKeys.VisionRecipeKey) as VisionDef;
            ShowInitZeroIndexValue();
        }

        public void OnModelSelectChanged(string modelName)
        {
        }

        public void OnSaved(Int32 id, String recipeName)
        {
        }

        /// <summary>
        /// Same pre-save pass as the other two adapters; the id and name are not used.
        /// </summary>
        public Boolean PreSaved(Int32 id, String recipeName)
        {
            // 수동으로 Coord Setting값 넣어줌
            foreach (var UnitRecipe in SelectedVisionDef.UnitRecipes)
            {
                foreach (var SubSysRecipe in UnitRecipe.SubSysRecipes)
                {
                    CalculateCoordSystem(SubSysRecipe);
                }
            }


            if (StaticCoordSettingVM != null)
            {
                return StaticCoordSettingVM.SaveRecipe();
            }

            return true;
        }

        /// <summary>
        /// Mirrors OnChanged, including the reload by name and the lookup by id.
        /// </summary>
        public void Reloaded((Int32 id, String recipeName) recipe)
        {
            _Aurora.ModelManager.ReloadModelItem(recipe.recipeName, VisionKeys.VisionRecipeKey);
            // 그냥 갱신해줌
            SelectedVisionDef = _Aurora.RecipeManager.RecipeItem(recipe.id, VisionKeys.VisionRecipeKey) as VisionDef;
            ShowInitZeroIndexValue();
        }

        #endregion
    }
}
