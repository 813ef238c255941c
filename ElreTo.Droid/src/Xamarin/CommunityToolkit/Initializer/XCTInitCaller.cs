/*
 * CallInit passes straight through to the Community Toolkit's XCT.Init.
 */
using Android.Content;
using Android.Runtime;
using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
    internal sealed class XCTInitCaller
    {
        public void CallInit() => XCT.Init();
    }
}
