/*
 * Exposes a CallInit method that runs Xamarin Community Toolkit setup through XCT.Init.
 */
using System.Runtime.CompilerServices;
using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
    [CompilerGenerated]
    sealed class XCTInitCaller
    {
        public void CallInit()
        {
            XCT.Init();
        }
    }
}
