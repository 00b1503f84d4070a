using System;

namespace LansaLor.SWSCore
{
    /// <summary>
    /// Application-wide values: those set once at start-up (Global.asax) and the company's
    /// options read from appSettings.
    /// </summary>
    public static class WebSettings
    {
        public static string Version { get; set; }
        public static Exception StartupException { get; set; }
        public static bool ShowPerennialCustomizations { get; set; }

        /// <summary>US company: bank routing numbers are checked as ABA numbers.</summary>
        public static bool IsUsCompany => new AppSettings().GetBool("IsUsCompany");

        /// <summary>The company keeps service ticket documents in its Qualelix Docs database.</summary>
        public static bool UsesQualelixDocs => new AppSettings().GetBool("UsesQualelixDocs");
    }
}
