/*
 * Looks up the launcher's user-facing texts by key in one of two in-memory tables, chosen by
 * Current, and fills their placeholders. Current is settled once, when the type is first used,
 * from App.config or the UI culture, and Get reads it on every call, so assigning Current switches
 * all later lookups. Other parts of the launcher pass only keys: the patch run's progress reports
 * carry a StatusKey and StatusArgs, and the game launcher asks for "LaunchFileMissing" and
 * "LaunchFailed" with the file's relative path and the exception message.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;

namespace Metin2Launcher.Localization
{
    // The launcher's texts in both languages. Current comes from the "Language" setting ("tr" or
    // "en"), else from the system's UI language: Turkish for tr, English otherwise.
    internal static class LocalizationManager
    {
        /// <summary>
        /// The initializer runs before the Turkish and English tables are built, because static
        /// initializers run in textual order, so Detect must not call Get or read those tables.
        /// </summary>
        public static Language Current { get; set; } = Detect();

        /// <summary>
        /// Anything that is not exactly "tr", ignoring case, counts as English: "en", "de", an
        /// unknown code and also a full tag such as "tr-TR" written in the setting.
        /// </summary>
        private static Language Detect()
        {
            string setting = ConfigurationManager.AppSettings["Language"];
            // A blank setting falls back to the UI culture's two-letter code, so a tr-TR system
            // gives "tr" and the invariant culture gives "iv", which ends up English.
            string code = string.IsNullOrWhiteSpace(setting) ? CultureInfo.CurrentUICulture.TwoLetterISOLanguageName : setting.Trim();
            return string.Equals(code, "tr", StringComparison.OrdinalIgnoreCase) ? Language.Turkish : Language.English;
        }

        /// <summary>
        /// Formats the text of the key with the args; an unknown key gives the key itself, so a
        /// missing text shows up instead of failing.
        /// </summary>
        public static string Get(string key, params object[] args)
        {
            // Keys are matched by the dictionaries' default comparer, which is ordinal and
            // case-sensitive, so "play" misses "Play" and comes back as "play".
            string text;
            // A null key returns an empty string rather than throwing. An unknown key returns the
            // key unchanged, and any args are ignored.
            if (key == null || !(Current == Language.Turkish ? Turkish : English).TryGetValue(key, out text))
                return key ?? "";
            // Without args the text comes back unformatted, so Get("TrayOpen") gives "Open {0}"
            // with the braces intact. With args, string.Format uses the current culture.
            // Get("LaunchDays", 2, 5, 7, 9) gives "2d 05:07:09" in English and "2 gün 05:07:09" in
            // Turkish. Passing fewer args than the text has placeholders throws FormatException.
            return args == null || args.Length == 0 ? text : string.Format(text, args);
        }

        /// <summary>
        /// Filled through the indexer, so a key written twice keeps its last value without an
        /// error. Every key here needs a twin in English: a key missing from the current language's
        /// table shows as the bare key name.
        /// </summary>
        private static readonly Dictionary<string, string> Turkish = new Dictionary<string, string>
        {
            ["HeroEyebrow"] = "EFSANE YENİDEN DOĞUYOR",
            ["HeroTagline"] = "Kadim topraklarda yeni bir macera seni bekliyor.",
            ["NavHome"] = "ANA SAYFA",
            ["NavRegister"] = "KAYIT OL",
            ["NavEvents"] = "ETKİNLİKLER",
            ["NavRanking"] = "SIRALAMA",
            ["NavEp"] = "EP SATIN AL",
            ["NavSupport"] = "DESTEK",
            ["PresentationHint"] = "Sunucuyu keşfet",
            ["Presentation"] = "Tanıtım",
            ["News"] = "Haberler",
            ["AllNews"] = "Tüm haberler",
            ["Events"] = "Etkinlikler",
            ["PlayersInGame"] = "OYUNDA",
            ["Accounts"] = "HESAP",
            ["Characters"] = "KARAKTER",
            ["Server"] = "SUNUCU",
            ["ServerOpen"] = "Açık",
            ["ServerClosed"] = "Kapalı",
            ["GameUpToDate"] = "Oyun güncel",
            ["Minimize"] = "Simge durumuna küçült",
            ["Close"] = "Kapat",
            ["GameSettings"] = "Oyun ayarları",
            ["RepairFiles"] = "Dosyaları onar",
            ["TrayOpen"] = "{0} penceresini aç",
            ["TrayExit"] = "Çıkış",
            ["LoadingContent"] = "İçerik yükleniyor…",
            ["NoNews"] = "Henüz haber yok.",
            ["NoEvents"] = "Yaklaşan etkinlik yok.",
            ["EventActive"] = "ŞU AN AKTİF",
            ["Today"] = "Bugün",
            ["Tomorrow"] = "Yarın",
            ["CatPatch"] = "YAMA",
            ["CatEvent"] = "ETKİNLİK",
            ["CatShop"] = "NESNE MARKET",
            ["CatAnnouncement"] = "DUYURU",
            ["JustNow"] = "az önce",
            ["MinutesAgo"] = "{0} dk önce",
            ["HoursAgo"] = "{0} sa önce",
            ["DaysAgo"] = "{0} gün önce",
            ["LaunchTitle"] = "SUNUCU AÇILIŞINA",
            ["LaunchDays"] = "{0} gün {1:00}:{2:00}:{3:00}",
            ["Preparing"] = "Hazırlanıyor…",
            ["TotalPercent"] = "%{0}",
            ["DownloadingFile"] = "{0} indiriliyor",
            ["FileProgress"] = "%{0} · {1}",
            ["TotalBytes"] = "{0} / {1}",
            ["TimeLeftSec"] = "{0} sn kaldı",
            ["TimeLeftMin"] = "{0} dk kaldı",
            ["ManifestUnreachable"] = "Güncelleme sunucusuna ulaşılamadı: {0}",
            ["FileInUse"] = "Bir oyun dosyası başka bir program tarafından kullanılıyor. Oyunu kapatıp tekrar deneyin.",
            ["FileInUseBy"] = "Bir oyun dosyası şu program tarafından kullanılıyor: {0}. Kapatıp tekrar deneyin.",
            ["PermissionDeniedBlocked"] = "Oyun klasörüne yazma izni yok. Başlatıcıyı yönetici olarak çalıştırın.",
            ["FilesFailedBlocked"] = "{0} dosya güncellenemedi. Tekrar deneyin.",
            ["Play"] = "OYNA",
            ["Retry"] = "TEKRAR DENE",
            ["RunAsAdmin"] = "YÖNETİCİ OLARAK ÇALIŞTIR",
            ["Updating"] = "GÜNCELLENİYOR",
            ["AutoStartIn"] = "Oyun {0} sn içinde başlıyor",
            ["UnableToStartGame"] = "Oyun başlatılamadı",
            ["UnableToStartConfig"] = "Ayarlar başlatılamadı",
            ["FetchingManifest"] = "Dosya listesi alınıyor…",
            ["CheckingFiles"] = "Dosyalar denetleniyor…",
            ["Downloading"] = "{0} indiriliyor",
            ["UpdatingLauncher"] = "Başlatıcı güncelleniyor…",
            ["LaunchFileMissing"] = "{0} bulunamadı. Dosyaları onarmayı deneyin.",
            ["LaunchFailed"] = "{0} başlatılamadı: {1}",
        };

        /// <summary>
        /// Holds the same keys as the Turkish table, but some placeholders sit in other spots.
        /// "TotalPercent" with 42 gives "42%" here and "%42" in Turkish, so callers must pass args
        /// in the order the key defines, not the order they appear in the text.
        /// </summary>
        private static readonly Dictionary<string, string> English = new Dictionary<string, string>
        {
            ["HeroEyebrow"] = "THE LEGEND IS REBORN",
            ["HeroTagline"] = "A new adventure awaits you in the ancient lands.",
            ["NavHome"] = "HOME",
            ["NavRegister"] = "REGISTER",
            ["NavEvents"] = "EVENTS",
            ["NavRanking"] = "RANKING",
            ["NavEp"] = "BUY EP",
            ["NavSupport"] = "SUPPORT",
            ["PresentationHint"] = "Discover the server",
            ["Presentation"] = "Presentation",
            ["News"] = "News",
            ["AllNews"] = "All news",
            ["Events"] = "Events",
            ["PlayersInGame"] = "PLAYERS IN GAME",
            ["Accounts"] = "ACCOUNTS",
            ["Characters"] = "CHARACTERS",
            ["Server"] = "SERVER",
            ["ServerOpen"] = "Online",
            ["ServerClosed"] = "Offline",
            ["GameUpToDate"] = "Game is up to date",
            ["Minimize"] = "Minimize",
            ["Close"] = "Close",
            ["GameSettings"] = "Game settings",
            ["RepairFiles"] = "Repair files",
            ["TrayOpen"] = "Open {0}",
            ["TrayExit"] = "Exit",
            ["LoadingContent"] = "Loading content…",
            ["NoNews"] = "No news yet.",
            ["NoEvents"] = "No upcoming events.",
            ["EventActive"] = "ACTIVE NOW",
            ["Today"] = "Today",
            ["Tomorrow"] = "Tomorrow",
            ["CatPatch"] = "PATCH",
            ["CatEvent"] = "EVENT",
            ["CatShop"] = "ITEM SHOP",
            ["CatAnnouncement"] = "NOTICE",
            ["JustNow"] = "just now",
            ["MinutesAgo"] = "{0} min ago",
            ["HoursAgo"] = "{0} h ago",
            ["DaysAgo"] = "{0} d ago",
            ["LaunchTitle"] = "SERVER LAUNCH IN",
            ["LaunchDays"] = "{0}d {1:00}:{2:00}:{3:00}",
            ["Preparing"] = "Preparing…",
            ["TotalPercent"] = "{0}%",
            ["DownloadingFile"] = "Downloading {0}",
            ["FileProgress"] = "{0}% · {1}",
            ["TotalBytes"] = "{0} / {1}",
            ["TimeLeftSec"] = "{0} s left",
            ["TimeLeftMin"] = "{0} min left",
            ["ManifestUnreachable"] = "Could not reach the update server: {0}",
            ["FileInUse"] = "A game file is in use by another program. Close the game and try again.",
            ["FileInUseBy"] = "A game file is in use by {0}. Close it and try again.",
            ["PermissionDeniedBlocked"] = "No permission to write to the game folder. Run the launcher as administrator.",
            ["FilesFailedBlocked"] = "{0} file(s) could not be updated. Try again.",
            ["Play"] = "PLAY",
            ["Retry"] = "RETRY",
            ["RunAsAdmin"] = "RUN AS ADMINISTRATOR",
            ["Updating"] = "UPDATING",
            ["AutoStartIn"] = "The game starts in {0} s",
            ["UnableToStartGame"] = "Unable to start the game",
            ["UnableToStartConfig"] = "Unable to start the settings",
            ["FetchingManifest"] = "Fetching the file list…",
            ["CheckingFiles"] = "Checking files…",
            ["Downloading"] = "Downloading {0}",
            ["UpdatingLauncher"] = "Updating the launcher…",
            ["LaunchFileMissing"] = "{0} was not found. Try repairing the files.",
            ["LaunchFailed"] = "{0} could not be started: {1}",
        };
    }
}
