/*
 * Three activities share app startup through static state on COM. SchemeLauncher receives
 * deep-link intents: it stamps COM.AndroidSchemeTime, may store a URL built from the link in
 * COM.AndroidSchemeUrl, and then starts MainActivity. SplashScreen, the main launcher, starts
 * MainActivity only if no scheme launch happened in the last five seconds. MainActivity
 * initializes the UI plugins and the WeChat API, keeps a static reference to itself, and then
 * loads the Forms App.
 */
using System;
using System.Net.Http.Headers;

using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using FFImageLoading.Forms.Platform;
using Xamarin.Forms.Platform.Android;
using ZXing.Mobile;
using LanviVio.Droid.Controls;
using CarouselView.FormsPlugin.Android;
using Plugin.CurrentActivity;
using Xamarin.Forms.Internals;
using Plugin.XF.AppInstallHelper;
using Android.Content;
using Com.Tencent.MM.Opensdk.Openapi;
using LanviVio.Droid.wxapi;
using Com.Tencent.MM.Opensdk.Modelmsg;
using Xamarin.Forms.Platform.Android.FastRenderers;
using Android.Nfc;
using Android.Nfc.CardEmulators;
using Android.Graphics;
using LanviVio.Code;
using System.Security.Policy;
using Android.Support.V4.Content;

namespace LanviVio.Droid
{
	        [Activity(MainLauncher = true, NoHistory = true
        , Theme = "@style/Theme.Splash"
, Name = "com.velvavan.Sping.SplashScreen", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.Keyboard | ConfigChanges.ScreenSize)]
    public class SplashScreen : Activity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Intent mainActivity = new Intent(this, typeof(MainActivity));
            // A scheme launch at 12:00:00 followed by the splash at 12:00:03 gives 3 seconds, so
            // the splash starts nothing and only finishes; after 5 seconds it starts MainActivity.
            if ((DateTime.Now - Code.COM.AndroidSchemeTime).TotalSeconds > 5)
            {
                StartActivity(mainActivity);
            }

            // Finish runs in both branches, so the splash never stays open.
            Finish();
        }
    }

    [Activity(Label = "SchemeLauncher", Theme = "@style/MainTheme", Name = "com.velvavan.Sping.SchemeLauncher", Exported = true, LaunchMode = LaunchMode.SingleInstance)]
    public class SchemeLauncher : Activity
    {

        protected override void OnCreate(Bundle bundle)
        {
            // The time is stamped first so that SplashScreen's five-second check can see this
            // launch.
            Code.COM.AndroidSchemeTime = DateTime.Now;
            base.OnCreate(bundle);



            var uriData = Intent.Data;
            // A link without data or without a query stores no URL, but MainActivity is still
            // started below.
            if (uriData != null)
            {
                if (uriData.Query != null)
                {

                    // Every "//" is removed and the text is lowercased, so "//Shop/Item" becomes
                    // "shop/item", which fills argument 0 of ServiceUrl.
                    string shareFarmUrl = string.Format(LanviVio.Code.COM.ServiceUrl, uriData.SchemeSpecificPart.Replace("//", "").ToLower());
                    LanviVio.Code.COM.AndroidSchemeUrl = shareFarmUrl;
                }
            }
            Intent mainActivity = new Intent(this, typeof(MainActivity));
            StartActivity(mainActivity);
            Finish();
        }
    }
    [Activity(
           MainLauncher = false,
           Label = "速猫",
		   Icon = "@drawable/Logo",
           Theme = "@style/MainTheme",
           ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.Keyboard | ConfigChanges.ScreenSize)]

    public class MainActivity : FormsAppCompatActivity
    {
		/// <summary>
		/// Set to the running instance in OnCreate, together with WeChat.PA.
		/// </summary>
		public static MainActivity PA;

		public static IWXAPI wxApi;
		/// <summary>
		/// The same id is used to create and to register the WeChat API.
		/// </summary>
		public  string AppID = LanviVio.Code.COM.AppId_Wechat;
		
		protected override void OnCreate(Bundle bundle)
        {
		    FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;
			Stormlion.PhotoBrowser.Droid.Platform.Init(this);
			base.OnCreate(bundle);

			
			CachedImageRenderer.Init(true);
            ZXing.Net.Mobile.Forms.Android.Platform.Init();
            MobileBarcodeScanner.Initialize(Application);
            Rg.Plugins.Popup.Popup.Init(this, bundle);
            Xamarin.Forms.Forms.SetFlags("CarouselView_Experimental", "SwipeView_Experimental");
            Xamarin.Essentials.Platform.Init(this, bundle);
            

            CrossInstallHelper.Current.Init("com.velvavan.sping.fileprovider");

			// wechat api
			wxApi = WXAPIFactory.CreateWXAPI(this, AppID, true);
            wxApi.RegisterApp(AppID);
			// Both static references point to this activity once the API is registered.
			WeChat.PA= PA = this;
          
            CrossCurrentActivity.Current.Init(this, bundle);
		
			CarouselViewRenderer.Init();
			// Forms is initialized after the plugins and before LoadApplication, which needs it.
			Xamarin.Forms.Forms.Init(this, bundle);
			LoadApplication(new App());
		}

		

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
		{
			// Results go to Xamarin.Essentials first so that its pending permission requests
			// complete, and then to the base class.
			Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}
	}
}
