using System.Resources;

namespace com.CydaLix.Taskbar.Properties
{
    /// <summary>
    /// Strongly typed access to the strings in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get { return resourceMan ?? (resourceMan = new ResourceManager("com.CydaLix.Taskbar.Properties.Resources", typeof(Resources).Assembly)); }
        }

        internal static string Already_Running
        {
            get { return ResourceManager.GetString("Already_Running"); }
        }

        internal static string Error
        {
            get { return ResourceManager.GetString("Error"); }
        }

        internal static string XML_Filter
        {
            get { return ResourceManager.GetString("XML_Filter"); }
        }

        internal static string Import_Failed
        {
            get { return ResourceManager.GetString("Import_Failed"); }
        }

        internal static string Import_Failed_Title
        {
            get { return ResourceManager.GetString("Import_Failed_Title"); }
        }

        internal static string Export_Failed
        {
            get { return ResourceManager.GetString("Export_Failed"); }
        }

        internal static string Export_Failed_Title
        {
            get { return ResourceManager.GetString("Export_Failed_Title"); }
        }

        internal static string Configuration_Required
        {
            get { return ResourceManager.GetString("Configuration_Required"); }
        }

        internal static string Configuration_Required_Title
        {
            get { return ResourceManager.GetString("Configuration_Required_Title"); }
        }

        internal static string Server_Not_Configured
        {
            get { return ResourceManager.GetString("Server_Not_Configured"); }
        }

        internal static string Swivel_Error
        {
            get { return ResourceManager.GetString("Swivel_Error"); }
        }
    }
}
