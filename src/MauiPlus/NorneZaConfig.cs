global using BlazorBootstrap;
global using CommunityToolkit.Maui;
global using MauiPlus;
global using MauiWebApi.Services;
global using Microsoft.AspNetCore.Components;
global using Microsoft.AspNetCore.Components.Forms;
global using Microsoft.AspNetCore.Components.Web;
global using Microsoft.Maui.Controls.Shapes;
global using Microsoft.Maui.Dispatching;
global using Microsoft.Maui.Graphics;
global using System.Text.Json;
global using Toast = BlazorBootstrap.Toast;
#if ANDROID
global using Android.Webkit;
global using MauiPlus;
global using Activity = Android.App.Activity;
using Microsoft.AspNetCore.Components;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using System.Security.Cryptography;
using Uri = Android.Net.Uri;
using ZXing;
using System.Text.Json;
#endif


namespace MauiPlus
{
    public class NorneZaConfig
    {
        public string LastUpdate { get; set; }

        /// <summary>
        /// 同步远程配置
        /// </summary>
        /// <returns></returns>
        public static async Task<NorneZaConfig> SyncJsonConfig()
        {
            try
            {
                using var httpClient = new HttpClient();
                return FromString(await httpClient.GetStringAsync("https://git.apps.example/config/"));
            }
            catch(Exception e)
            {
                return new NorneZaConfig();
            }
        }
        public List<SiteName> Sites { get; set; } = new List<SiteName>();

        public NorneZaConfig()
        {
            LastUpdate = DateTime.Now.ToString();
            Sites = new List<SiteName>
            {
                new SiteName("ToolKit", "tool.apps.example"),
                new SiteName("SimpleTPV", "tpv.apps.example"),
                new SiteName("JovenRes", "vip00.apps.example"),
                new SiteName("Default", "a.apps.example"),
                new SiteName("PDA", "pda.apps.example"),
                new SiteName("Owner", "owner.example"),
                new SiteName("Dev", "w11.apps.example"),
            };
        }

        public string GetUrl(string name)
        {
            return Sites.FirstOrDefault(s => s.Name == name)?.Url;
        }

        public override string ToString()
        {
            return Ultis.ObjectToJsonIndented(this);
        }

        public string ToBase64String()
        {
            return NativeApi.EncodeToBase64(Ultis.ObjectToJsonIndented(this));
        }
        public static NorneZaConfig FromString(string json)
        {
            try
            {
                return JsonSerializer.Deserialize<NorneZaConfig>(json) ?? new NorneZaConfig();
            }
            catch (Exception ex)
            {
                return new NorneZaConfig();
            }
        }
        public static NorneZaConfig FromBase64String(string base64)
        {
            try
            {
                var bytes = Convert.FromBase64String(base64);
                string text = NativeApi.DecodeFromUtf8Bytes(bytes);
                // 再将 text 转成 NorneZaConfig 对象
                return JsonSerializer.Deserialize<NorneZaConfig>(text) ?? new NorneZaConfig();

            }
            catch (Exception ex)
            {
                return new NorneZaConfig();
            }

        }
        public void SetUrl(string name, string url)
        {
            var site = Sites.FirstOrDefault(s => s.Name == name);
            if (site != null)
                site.Url = url;
            else
                Sites.Add(new SiteName(name, url));
        }

        public void RemoveSite(string name)
        {
            var site = Sites.FirstOrDefault(s => s.Name == name);
            if (site != null)
            {
                Sites.Remove(site);
            }
        }

        public class SiteName
        {
            public SiteName(string Name, string Url)
            {
                this.Name = Name;
                this.Url = Url;
            }

            public string Name { get; set; }
            public string Url { get; set; }
        }
    }


}
