// Stand-in for the phone's System.IO.IsolatedStorage.IsolatedStorageSettings: the app's key/value
// settings, kept in the file __ApplicationSettings of the local folder (PHONE_LOCAL, the root of
// IsolatedStorageFile). Values are written with their type (JSON), so a List<string> reads back
// as a List<string>. Written by Save(), and after Deactivated and Closing (PhoneApplicationService).
using System.Collections.Generic;
using System.Text.Json;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        const string FileName = "__ApplicationSettings";

        static IsolatedStorageSettings _applicationSettings;

        readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        readonly string _path;

        IsolatedStorageSettings(string path)
        {
            _path = path;
            if (File.Exists(path))
            {
                Load();
            }
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (_applicationSettings == null)
                {
                    _applicationSettings = new IsolatedStorageSettings(Path.Combine(IsolatedStorageFile.LocalFolder, FileName));
                }
                return _applicationSettings;
            }
        }

        /// <summary>Saves the settings if the app has used them (the phone saves them on deactivation and exit).</summary>
        internal static void SaveIfLoaded()
        {
            if (_applicationSettings != null)
            {
                _applicationSettings.Save();
            }
        }

        sealed class Entry
        {
            public string Key { get; set; }
            public string Type { get; set; }
            public JsonElement Value { get; set; }
        }

        void Load()
        {
            var entries = JsonSerializer.Deserialize<List<Entry>>(File.ReadAllText(_path));
            foreach (Entry entry in entries)
            {
                object value = null;
                if (entry.Type != null)
                {
                    Type type = System.Type.GetType(entry.Type, true);
                    value = entry.Value.Deserialize(type);
                }
                _values[entry.Key] = value;
            }
        }

        public void Save()
        {
            var entries = new List<Entry>();
            foreach (KeyValuePair<string, object> pair in _values)
            {
                Type type = pair.Value == null ? null : pair.Value.GetType();
                // Unlike the phone, which serializes settings with DataContractSerializer, this
                // stub stores only what System.Text.Json writes by default (public properties, no
                // fields). A value whose data sits in fields or [DataMember] members therefore
                // reads back without that data.
                entries.Add(new Entry
                {
                    Key = pair.Key,
                    Type = type == null ? null : type.AssemblyQualifiedName,
                    Value = JsonSerializer.SerializeToElement(pair.Value, type ?? typeof(object))
                });
            }
            string temporary = _path + ".tmp";
            File.WriteAllText(temporary, JsonSerializer.Serialize(entries));
            File.Move(temporary, _path, true);
        }

        public object this[string key]
        {
            get
            {
                object value;
                if (!_values.TryGetValue(key, out value))
                {
                    throw new KeyNotFoundException(key);
                }
                return value;
            }
            set { _values[key] = value; }
        }

        public bool Contains(string key)
        {
            return _values.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            _values.Add(key, value);
        }

        public bool Remove(string key)
        {
            return _values.Remove(key);
        }
    }
}
