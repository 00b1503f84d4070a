using System;
using System.Web.UI;

namespace LansaLor.controls {
    public class FooterBase : UserControl {
        private static string _copyrightYear;

        /// <summary>
        /// Runs once per app domain, so the year is fixed at first use until restart.
        /// </summary>
        static FooterBase()
        {
            _copyrightYear = DateTime.Now.ToString("yyyy");
        }

        public string CopyrightYear
        {
            get { return _copyrightYear; }
        }
    }
}
