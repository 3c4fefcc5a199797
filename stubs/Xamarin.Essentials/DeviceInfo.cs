// Stand-in for Xamarin.Essentials' DeviceInfo, DevicePlatform, AppInfo and VersionTracking: the device reports itself as an Android phone running version 1.0.0.
using System;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string name;

        DevicePlatform(string name) => this.name = name;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => string.Equals(name, other.name, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => name == null ? 0 : name.GetHashCode();
        public override string ToString() => name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public static class AppInfo
    {
        public static string PackageName => "com.example.raltelix";
        public static string VersionString => "1.0.0";
    }

    public static class VersionTracking
    {
        // Nothing here reads the launch history, so there is nothing to record.
        public static void Track() { }

        public static string CurrentVersion => AppInfo.VersionString;
    }
}
