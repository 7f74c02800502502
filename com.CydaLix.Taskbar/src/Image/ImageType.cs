namespace com.CydaLix.Taskbar.Image
{
    /// <summary>
    /// The kinds of image the authentication server draws: the TURing security string, its string
    /// index, and the request that sends the security string by message.
    /// </summary>
    public enum ImageType
    {
        turing, index, passmark
    }
}
