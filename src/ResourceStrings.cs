    /*
     * Looks up localised message text in the assembly's embedded resources. The ResourceManager is
     * created on first use and cached in a static field, and each message getter asks it for one
     * named string in the culture set through SetCulture.
     */
    using System.Resources;
    using System.Globalization;

    internal sealed class ResourceStrings
    {
        private ResourceStrings()
        {
        }

        internal static ResourceManager GetResourceManager()
        {
            if (object.ReferenceEquals(ResourceStrings.resourceManager, null))
            {
                ResourceManager manager = new ResourceManager(StringTable.Lookup(1269182196), typeof(ResourceStrings).Assembly);
                ResourceStrings.resourceManager = manager;
            }
            return ResourceStrings.resourceManager;
        }

        internal static CultureInfo GetCulture()
        {
            return ResourceStrings.culture;
        }

        internal static void SetCulture(CultureInfo value)
        {
            ResourceStrings.culture = value;
        }

        internal static string GetNotFoundMessage()
        {
            return ResourceStrings.GetResourceManager().GetString(StringTable.Lookup(1269182108), ResourceStrings.culture);
        }

        internal static string GetCancelledMessage()
        {
            return ResourceStrings.GetResourceManager().GetString(StringTable.Lookup(1269182122), ResourceStrings.culture);
        }

        internal static string GetUnknownErrorMessage()
        {
            return ResourceStrings.GetResourceManager().GetString(StringTable.Lookup(1269182020), ResourceStrings.culture);
        }

        private static ResourceManager resourceManager;

        /// <summary>
        /// This stays null until SetCulture is called, and ResourceManager reads a null culture as
        /// the current UI culture.
        /// </summary>
        private static CultureInfo culture;
    }
