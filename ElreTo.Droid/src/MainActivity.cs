/*
 * Hosts the Xamarin.Forms app on Android and passes Datalogic barcode reads into it. OnCreate sets
 * the thread culture and initializes popups, the ZXing scanner, Forms, Essentials and SQLite. It
 * then stores the status bar, navigation bar and action bar heights on App, in density-independent
 * units, before loading the App. After loading, it locks portrait, asks for all-files access and
 * forces the light theme. The activity is registered as the decoder's read listener in OnResume
 * and removed in OnPause, and each read is sent through MessagingCenter under "BarCode".
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using ElreTo.Pages.Comum;
using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Com.Datalogic.Decode;
using AndroidX.AppCompat.App;
using System.Threading;
using System.Globalization;

namespace ElreTo.Droid
{
    [Activity(Label = "ElreTo - Mobile", Icon = "@drawable/icon", Theme = "@style/MainTheme", LaunchMode = global::Android.Content.PM.LaunchMode.SingleTop
    , ConfigurationChanges = global::Android.Content.PM.ConfigChanges.ScreenSize | global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.FontScale, Exported = true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity, IReadListener
    {
        /// <summary>
        /// Created on the first OnResume and reused afterwards; only the listener registration is
        /// toggled on resume and pause.
        /// </summary>
        BarcodeManager Decoder;
        /// <summary>
        /// Assigned in OnCreate, so it holds the most recently created activity.
        /// </summary>
        public static Activity Instance = null;

        protected override void OnCreate(Bundle bundle)
        {
            Instance = this;

            var culture = new CultureInfo("pt-BR");
            // Only the current thread's CurrentCulture is set, so formatting on this thread
            // follows pt-BR; CurrentUICulture is left unchanged.
            Thread.CurrentThread.CurrentCulture = culture;

            // Both layout resources are assigned before base.OnCreate runs.
            global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
            global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
            
            base.OnCreate(bundle);

            // Initialize the popups library
            Popup.Init(this);

            // Initialize the scanner
            ZXing.Net.Mobile.Forms.Android.Platform.Init();

            Forms.Init(this, bundle);
            Platform.Init(this, bundle);

            SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_e_sqlite3());

            // Pixel size divided by density gives the height in dp: for example, 72 px at density
            // 3.0 gives 24. If the lookup returns 0, the App value is not assigned.
            var resourceId = Resources.GetIdentifier("status_bar_height", "dimen", "android");
            if (resourceId > 0)
            {
                App.StatusBarHeight = (int)(Resources.GetDimensionPixelSize(resourceId) / Resources.DisplayMetrics.Density);
            }

            resourceId = Resources.GetIdentifier("navigation_bar_height", "dimen", "android");
            if (resourceId > 0)
            {
                App.NavigationBarHeight = (int)(Resources.GetDimensionPixelSize(resourceId) / Resources.DisplayMetrics.Density);
            }

            // GetDimension falls back to 0 when the attribute cannot be resolved. Recycle is
            // called only after the value has been read.
            TypedArray styledAttributes = Theme.ObtainStyledAttributes(new[] { global::Android.Resource.Attribute.ActionBarSize /* 0x10102eb */ });
            App.ActionBarHeight = (int)(styledAttributes.GetDimension(0, 0) / Resources.DisplayMetrics.Density);
            styledAttributes.Recycle();

            // The three bar heights are already set on App when it is created and loaded here.
            LoadApplication(new App());
            
            RequestedOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;

            // A builder with no options enabled produces a VM policy with no checks, which
            // replaces the current one.
            var builder = new StrictMode.VmPolicy.Builder();
            StrictMode.SetVmPolicy(builder.Build());
            try
            {
                // Any exception from this check or from both launch attempts is swallowed, so
                // startup continues without the permission.
                if (!Android.OS.Environment.IsExternalStorageManager)
                {
                    try
                    {
                        // First opens this package's own settings page through a package: URI. If
                        // starting it throws, the catch opens the same action without data.
                        var intentPerm = new Android.Content.Intent(Android.Provider.Settings.ActionManageAppAllFilesAccessPermission);
                        var uriPerm = Android.Net.Uri.Parse("package:" + this.PackageName);
                        intentPerm.SetData(uriPerm);
                        this.StartActivity(intentPerm);
                    }
                    catch
                    {
                        var intentPerm = new Android.Content.Intent();
                        intentPerm.SetAction((Android.Provider.Settings.ActionManageAppAllFilesAccessPermission));
                        this.StartActivity(intentPerm);
                    }
                }
            }
            catch { }

            // DESATIVA DARK MODE NATIVO
            try
            {
                // Light mode is forced both in Forms and on the AppCompat delegate.
                Xamarin.Forms.Application.Current.UserAppTheme = OSAppTheme.Light;
                
                Delegate.SetLocalNightMode(AndroidX.AppCompat.App.AppCompatDelegate.ModeNightNo);
            }
            catch { }
        }

        /// <summary>
        /// Each read applies a fresh default configuration with FontScale 0.9 to the base
        /// resources, replacing the user's font scale. If anything throws, the unmodified base
        /// resources are returned.
        /// </summary>
        public override Android.Content.Res.Resources Resources
        {
            get
            {
                try
                {
                    Android.Content.Res.Resources res = base.Resources;
                    Android.Content.Res.Configuration config = new Android.Content.Res.Configuration();
                    if (config == null)
                        config = new Android.Content.Res.Configuration();
                    config.SetToDefaults(); //Set it to default and reset the font scale and density

                    config.FontScale = (float)0.9;
                    //Update the resources
                    res.UpdateConfiguration(config, res.DisplayMetrics);

                    return res;
                }
                catch { return base.Resources; }
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            // Forwards the results to Xamarin.Essentials so that its pending permission requests
            // can complete.
            global::Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        [Obsolete]
        public override void OnBackPressed()
        {
            // While a LoadingPage is on the popup stack, Back is ignored. Otherwise the popup
            // library decides whether to close a popup or run the default back handling.
            if (PopupNavigation.Instance.PopupStack.Any(c => c.GetType() == typeof(LoadingPage))) return;
            Popup.SendBackPressed(base.OnBackPressed);
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (Decoder == null)
            {
                Decoder = new BarcodeManager();
            }
            // Exceptions from registering are ignored, which leaves barcode reads undelivered.
            try
            {
                Decoder.AddReadListener(this);


            }
            catch (Exception ex)
            {
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            // Decoder is null only if OnResume has never run.
            if (Decoder != null)
            {
                try
                {
                    Decoder.RemoveReadListener(this);
                }
                catch (Exception ex)
                {
                }
            }
        }

        void IReadListener.OnRead(IDecodeResult decodeResult)
        {

            // Subscribers must use Application as the sender type and string as the argument type
            // to receive the decoded text.
            global::Xamarin.Forms.MessagingCenter.Send<global::Xamarin.Forms.Application, string>(global::Xamarin.Forms.Application.Current, "BarCode", decodeResult.Text);
        }
    }
}
