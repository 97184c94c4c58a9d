// Stand-in for the host program's recipe editor: the view-model interfaces its ingredient, model
// and recipe menus call.
using System;

namespace Aurora.ViewModel
{
    public interface IIngredientViewModel
    {
        bool IsIngredientInUse(string itemName);
        void OnChanged(string itemName);
        void OnSaved(string itemName);
        bool PreSaved(string itemName);
        void Reloaded(string itemName);
    }

    public interface IModelViewModel
    {
        bool CanRename(string oldName, string newName, out string errMsg);
        void OnChanged(string modelName);
        void OnSaved(string modelName);
        bool PreSaved(string modelName);
        void Reloaded(string modelName);
    }

    public interface IRecipeViewModel
    {
        void OnChanged((Int32 id, String recipeName) recipe);
        void OnModelSelectChanged(string modelName);
        void OnSaved(Int32 id, String recipeName);
        bool PreSaved(Int32 id, String recipeName);
        void Reloaded((Int32 id, String recipeName) recipe);
    }
}
