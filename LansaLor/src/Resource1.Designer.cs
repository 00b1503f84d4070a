namespace LansaLor {
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly-typed access to the strings of Resource1.resx.
    /// </summary>
    internal class Resource1 {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal static ResourceManager ResourceManager {
            get {
                if (resourceMan == null)
                    resourceMan = new ResourceManager("LansaLor.Resource1", typeof(Resource1).Assembly);
                return resourceMan;
            }
        }

        internal static CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string ActiveLabel {
            get { return ResourceManager.GetString("ActiveLabel", resourceCulture); }
        }

        internal static string InactiveLabel {
            get { return ResourceManager.GetString("InactiveLabel", resourceCulture); }
        }

        internal static string ActivateLink {
            get { return ResourceManager.GetString("ActivateLink", resourceCulture); }
        }

        internal static string DeactivateLink {
            get { return ResourceManager.GetString("DeactivateLink", resourceCulture); }
        }

        internal static string Message_VerifyDuplicateCreditCard {
            get { return ResourceManager.GetString("Message_VerifyDuplicateCreditCard", resourceCulture); }
        }
    }
}
