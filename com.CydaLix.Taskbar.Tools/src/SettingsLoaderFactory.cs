/*
 * Lazily creates a single factory whose GetLoader builds a new RegistrySettingsLoader on every
 * call, so callers never share a loader instance.
 */
namespace com.CydaLix.Taskbar.Tools
{
    class SettingsLoaderFactory
    {
        private static SettingsLoaderFactory instance;

        private SettingsLoaderFactory()
        {}

        public static SettingsLoaderFactory Instance
        {
            get { return instance ?? (instance = new SettingsLoaderFactory()); }
        }

        public SettingsLoader GetLoader()
        {
            return new RegistrySettingsLoader();
        }
    }
}
