// Stand-in for Plugin.DeviceInfo: the device id, from DEVICEINFO_ID when the host sets it, else
// derived from the machine and user names, so it stays the same on this machine.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Plugin.DeviceInfo
{
    public interface IDeviceInfo
    {
        string Id { get; }
    }

    public static class CrossDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new DeviceInfo();

        private class DeviceInfo : IDeviceInfo
        {
            public string Id
            {
                get
                {
                    var id = Environment.GetEnvironmentVariable("DEVICEINFO_ID");
                    if (!string.IsNullOrEmpty(id)) return id;
                    using (var sha = SHA256.Create())
                    {
                        var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                        return BitConverter.ToString(hash, 0, 8).Replace("-", "").ToLower();
                    }
                }
            }
        }
    }
}
