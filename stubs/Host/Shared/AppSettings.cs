// Stand-in for the CyveTor client's application settings: named values in a dictionary, a snapshot, change subscriptions.
using System;
using System.Collections.Generic;

namespace Oblatix.CyveTor.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        T Get<T>(string name);
    }

    public class GlobalAppSettings
    {
        private readonly Dictionary<string, object> _values = new();
        private event Action<IGlobalAppSettingsSnapshot> Changed;

        public GlobalAppSettings(string dataDir) => _values["DataDir"] = dataDir;

        public TimeZoneInfo TimeZoneInfo => GetSnapshot().Get<TimeZoneInfo>("TimeZoneInfo") ?? TimeZoneInfo.Local;

        public IGlobalAppSettingsSnapshot GetSnapshot() => new Snapshot(new Dictionary<string, object>(_values));

        public void Set(string name, object value)
        {
            _values[name] = value;
            Changed?.Invoke(GetSnapshot());
        }

        public IDisposable SafeSubscribe(Action<IGlobalAppSettingsSnapshot> handler)
        {
            Changed += handler;
            return new Subscription(() => Changed -= handler);
        }

        private record Snapshot(Dictionary<string, object> Values) : IGlobalAppSettingsSnapshot
        {
            /// <summary>
            /// A value stored under a type other than the one asked for gives default. For example,
            /// an int 5 read as TimeSpan? gives null, so a setting's stored type must match its
            /// reader.
            /// </summary>
            public T Get<T>(string name) => Values.GetValueOrDefault(name) is T value ? value : default;
        }

        private record Subscription(Action Dispose_) : IDisposable
        {
            public void Dispose() => Dispose_();
        }
    }
}

namespace Oblatix.CyveTor.Shared
{
    using Oblatix.CyveTor.Shared.AppSettings;

    public static class GlobalAppSettingsExtensions
    {
        public static string DataDir(this IGlobalAppSettingsSnapshot settings) => settings.Get<string>("DataDir");
    }
}
