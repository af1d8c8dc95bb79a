/*
 * Shows the installed version and whether the server offers a newer one. The check runs
 * synchronously in the constructor through COM.GetNewVersion, so the page is built only after the
 * request returns or fails.
 */
using System;
using LanviVio.Code;
using MyModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LanviVio.Views.Layout
{
    /// <summary>
    /// 检查更新：当前版本和服务器上的最新版本
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VersionUpdate : ContentPage
    {
        public VersionUpdate()
        {
            InitializeComponent();
            currentVersion.Text = "当前版本：" + VersionTracking.CurrentVersion;
            VersionClass VH = COM.GetNewVersion();
            // Versions are compared as System.Version, so 1.10 counts as newer than 1.9; a null
            // result from a failed check shows the up-to-date text.
            if (VH != null && new Version(VH.VersionName) > new Version(VersionTracking.CurrentVersion))
            {
                newVersion.Text = "发现新版本：" + VH.VersionName;
                releaseNotes.Text = VH.ReleaseNotes;
            }
            else
            {
                newVersion.Text = "已是最新版本";
            }
        }
    }
}
