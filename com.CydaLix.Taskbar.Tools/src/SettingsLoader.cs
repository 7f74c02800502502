/*
 * Declares the contract for loading, saving and deleting general and server settings, updating two
 * image coordinates, and clearing.
 */
namespace com.CydaLix.Taskbar.Tools
{
    internal interface SettingsLoader
    {
        void LoadSettings(Settings settings);
        void SaveSettings(Settings settings);
        void LoadServerSettings(ServerSettings serverSet);
        void SaveServerSettings(ServerSettings serverSet);
        void DeleteSettings(Settings settings);
        void UpdateImageLocationX(int value);
        void UpdateImageLocationY(int value);
        void Clear();
    }
}
