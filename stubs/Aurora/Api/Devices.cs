// Stand-in for the host program's device layer: devices that can be activated, their configs kept
// as XML files in a folder, and the manager that holds both.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Aurora.Api.Devices
{
    public class Position
    {
        public Position() { }
        public Position(double x, double y, double t)
        {
            X = x;
            Y = y;
            T = t;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double T { get; set; }

        public override string ToString() => $"X: {X:0.####}, Y: {Y:0.####}, T: {T:0.####}";
    }

    public abstract class DeviceBase
    {
        protected DeviceBase(string id)
        {
            Id = id;
        }

        public string Id { get; }
        public bool IsActivated { get; private set; }

        public virtual void Activate()
        {
            IsActivated = true;
        }

        public virtual void Deactivate()
        {
            IsActivated = false;
        }
    }

    public abstract class DeviceConfig
    {
    }
}

namespace Aurora.Api
{
    using Aurora.Api.Devices;

    public class DeviceManager
    {
        readonly string _configFolder;
        readonly Dictionary<string, DeviceBase> _devices = new Dictionary<string, DeviceBase>();
        readonly Dictionary<string, DeviceConfig> _configs = new Dictionary<string, DeviceConfig>();

        public DeviceManager(string configFolder)
        {
            _configFolder = configFolder;
        }

        public object this[string id] => _devices.TryGetValue(id, out var device) ? device : null;

        public IEnumerable<DeviceBase> Devices => _devices.Values;

        /// <summary>Adds a device with its config; a config saved earlier for that id replaces the given one.</summary>
        public void Add(DeviceBase device, DeviceConfig config)
        {
            _devices[device.Id] = device;
            string path = ConfigPath(device.Id);
            if (File.Exists(path))
            {
                using var stream = File.OpenRead(path);
                config = (DeviceConfig)new XmlSerializer(config.GetType()).Deserialize(stream);
            }
            _configs[device.Id] = config;
        }

        public DeviceConfig GetDeviceConfig(string id) => _configs.TryGetValue(id, out var config) ? config : null;

        public void SaveDeviceConfig(string id)
        {
            var config = _configs[id];
            Directory.CreateDirectory(_configFolder);
            using var stream = File.Create(ConfigPath(id));
            new XmlSerializer(config.GetType()).Serialize(stream, config);
        }

        string ConfigPath(string id) => Path.Combine(_configFolder, id + ".xml");
    }
}
