// Stand-in for Microsoft.AppCenter (with its Analytics and Crashes parts): it sends nothing; it keeps
// the user id and the services started.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static string UserId { get; private set; }
        public static List<Type> Servicos { get; } = new List<Type>();

        public static void Start(string appSecret, params Type[] services) => Servicos.AddRange(services);

        public static void SetUserId(string userId) => UserId = userId;
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
    }
}
