/*
 * Declares the ServerType and RunType enumerations, each with four named values.
 */
namespace com.CydaLix.Taskbar.Tools
{
    public enum ServerType
    {
        Direct,IIS,ISA,Proxied
    }

    public enum RunType{
        Never,OnShow,OnNotFound,Always
    }
}
