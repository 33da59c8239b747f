/*
 * Sends one Google Analytics Measurement Protocol event per download as an HTTP GET, using
 * settings read once when the tracker is built.
 */
using System;
using System.Reflection;
using System.Net;
using System.IO;

namespace SoftwareUpdateUtility
{
    internal class GATracker
    {
        /// <summary>
        /// A new random GUID per instance, so every tracker reports as a separate client.
        /// </summary>
        internal string cid;
        internal string tid;
        internal bool disabled;

        public GATracker()
        {
            cid = Guid.NewGuid().ToString();
            tid = SettingUtils.GetGA_TID("UA-000000000-0");
            // Read only at construction; changing the setting later has no effect on an existing
            // instance.
            disabled = SettingUtils.IsGADisabled();
        }

        /// <summary>
        /// Builds the query by concatenation and escapes each caller-supplied value with
        /// Uri.EscapeDataString, so ampersands or spaces cannot split parameters. The application
        /// version comes from the executing assembly.
        /// </summary>
        public void TrackEvent(string downloadUrl, string displayName, string appTag, string version)
        {
            if (this.disabled)
            {
                return;
            }

            try
            {
                string url = "https://www.google-analytics.com/collect?v=1";

                // トラッキング ID / ウェブプロパティ ID 
                url += "&tid=" + this.tid;

                // ウェブサイトのユーザー数を匿名の IP アドレスで報告する必要がある
                url += "&aip=1&cid=" + this.cid;

                // ドキュメントの場所 URL 
                url += "&t=event&dl=";
                url += Uri.EscapeDataString(downloadUrl);

                //  ドキュメントのタイトルです。
                url += "&dt=";
                url += Uri.EscapeDataString(displayName);

                //  アプリケーション名
                url += "&an=IDPDownloader&av=";
                Assembly asm = Assembly.GetExecutingAssembly();
                url += asm.GetName().Version.ToString();

                // イベント タイプ
                url += "&ec=download&ea=download";

                // app_tag
                url += "&cd1=";
                url += Uri.EscapeDataString(appTag);

                // version
                url += "&cd2=";
                url += Uri.EscapeDataString(version);

                // locale
                url += "&cd3=";
                url += Uri.EscapeDataString(SettingUtils.GetLocationSetting());

                // ランダム値
                url += "&z=";
                // The random z value keeps caches from serving an earlier identical request.
                Random r = new Random();
                url += r.Next().ToString();

                //ダウンロード
                WebClientEx wc = new WebClientEx()
                {
                    CookieContainer = null
                };

                // The response body is read and discarded, because only sending the request
                // matters. Exceptions are caught and written to the console, so a failed hit does
                // not propagate to the caller.
                Stream st = wc.OpenRead(url);
                System.Text.Encoding enc = System.Text.Encoding.GetEncoding("ASCII");
                using (StreamReader sr = new StreamReader(st, enc))
                {
                    sr.ReadToEnd();
                    System.Console.WriteLine(url);

                    sr.Close();
                }
                st.Close();

            }
            catch
            {
                System.Console.WriteLine("Tracker failed to transmit.");
            }
        }
    }
}
