// Stand-in for the host program's environment: the ingredient, model and recipe managers (named
// items kept as XML files in a recipe folder), the device manager, the event bus and the sequence
// registry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Aurora.Api;

namespace Aurora
{
    public interface IAuroraEnvironment
    {
        string RecipeFolder { get; }
        string LogFolder { get; }
        IngredientsManager IngredientsManager { get; }
        ModelManager ModelManager { get; }
        RecipeManager RecipeManager { get; }
        DeviceManager DeviceManager { get; }
        IEventObservable EventObservable { get; }
        IEventPublisher EventPublisher { get; }
        SequenceEntry SequenceEntry { get; }
    }

    public class AuroraEnvironment : IAuroraEnvironment
    {
        public AuroraEnvironment(string recipeFolder, string logFolder)
        {
            RecipeFolder = recipeFolder;
            LogFolder = logFolder;
            IngredientsManager = new IngredientsManager(Path.Combine(recipeFolder, "Ingredient"));
            RecipeManager = new RecipeManager(Path.Combine(recipeFolder, "Recipe"));
            ModelManager = new ModelManager(Path.Combine(recipeFolder, "Model"), RecipeManager.Store);
            DeviceManager = new DeviceManager(Path.Combine(recipeFolder, "Device"));
            var bus = new EventBus();
            EventObservable = bus;
            EventPublisher = bus;
        }

        public string RecipeFolder { get; }
        public string LogFolder { get; }
        public IngredientsManager IngredientsManager { get; }
        public ModelManager ModelManager { get; }
        public RecipeManager RecipeManager { get; }
        public DeviceManager DeviceManager { get; }
        public IEventObservable EventObservable { get; }
        public IEventPublisher EventPublisher { get; }
        public SequenceEntry SequenceEntry { get; } = new SequenceEntry();

        /// <summary>Tells the three managers which type the items under a key are.</summary>
        public void RegisterItemType(string key, Type type)
        {
            IngredientsManager.Store.RegisterType(key, type);
            ModelManager.Store.RegisterType(key, type);
            RecipeManager.Store.RegisterType(key, type);
        }
    }

    /// <summary>Named items per key, each an XML file folder/key/name.xml, cached once read.</summary>
    public class ItemStore
    {
        readonly string _folder;
        readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();
        readonly Dictionary<(string, string), object> _items = new Dictionary<(string, string), object>();

        public ItemStore(string folder)
        {
            _folder = folder;
        }

        public void RegisterType(string key, Type type) => _types[key] = type;

        public object Item(string name, string key)
        {
            if (!_items.TryGetValue((key, name), out var item))
            {
                item = Load(name, key);
                if (item != null)
                {
                    _items[(key, name)] = item;
                }
            }
            return item;
        }

        public void Reload(string name, string key) => _items.Remove((key, name));

        public void Reload(string key)
        {
            foreach (var item in _items.Keys.Where(k => k.Item1 == key).ToList()) _items.Remove(item);
        }

        public void Save(string name, string key, object item)
        {
            string path = ItemPath(name, key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var stream = File.Create(path))
            {
                new XmlSerializer(item.GetType()).Serialize(stream, item);
            }
            _items[(key, name)] = item;
        }

        object Load(string name, string key)
        {
            string path = ItemPath(name, key);
            if (!File.Exists(path) || !_types.TryGetValue(key, out var type))
            {
                return null;
            }
            using var stream = File.OpenRead(path);
            return new XmlSerializer(type).Deserialize(stream);
        }

        string ItemPath(string name, string key) => Path.Combine(_folder, key, name + ".xml");
    }

    public class Ingredient
    {
        readonly ItemStore _store;
        readonly string _key;

        public Ingredient(ItemStore store, string key)
        {
            _store = store;
            _key = key;
        }

        public object IngredientItem(string itemName) => _store.Item(itemName, _key);
        public void ReloadIngredient(string itemName) => _store.Reload(itemName, _key);
        public void SaveIngredient(string itemName, object item) => _store.Save(itemName, _key, item);
    }

    public class IngredientsManager
    {
        public IngredientsManager(string folder)
        {
            Store = new ItemStore(folder);
        }

        public ItemStore Store { get; }
        public Ingredient Ingredient(string key) => new Ingredient(Store, key);
    }

    public class ModelManager
    {
        readonly ItemStore _recipes;

        public ModelManager(string folder, ItemStore recipes)
        {
            Store = new ItemStore(folder);
            _recipes = recipes;
        }

        public ItemStore Store { get; }
        public object ModelItem(string modelName, string key) => Store.Item(modelName, key);

        /// <summary>Recipes are made from the models, so the recipes under the key read their saved files again too.</summary>
        public void ReloadModelItem(string modelName, string key)
        {
            Store.Reload(modelName, key);
            _recipes.Reload(key);
        }
        public void SaveModelItem(string modelName, string key, object item) => Store.Save(modelName, key, item);
    }

    public class RecipeManager
    {
        public RecipeManager(string folder)
        {
            Store = new ItemStore(folder);
        }

        public ItemStore Store { get; }
        public object RecipeItem(int id, string key) => Store.Item(id.ToString(), key);
        public void SaveRecipeItem(int id, string key, object item) => Store.Save(id.ToString(), key, item);
    }
}

namespace Aurora.Api
{
    public static class AuroraApplicationExtension
    {
        /// <summary>The environment the host program set up for this application.</summary>
        public static IAuroraEnvironment Environment { get; set; }

        public static IAuroraEnvironment AuroraEnv(this System.Windows.Application application) => Environment;
    }
}
