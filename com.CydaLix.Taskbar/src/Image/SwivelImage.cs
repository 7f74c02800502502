/*
 * Downloads an image from a configured server and shows it stretched over its whole parent.
 * RefreshImage walks the servers in Settings in list order. For each server, Download builds the
 * URL for the current ImageType with the escaped user name and applies the proxy and TLS choices.
 * ShowImage then decodes the bytes and tracks the image's natural size. ImageChanged fires only
 * when that size changes, and ImageError fires with the last failure when every tried server
 * failed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Windows.Forms;
using com.CydaLix.Taskbar.Tools;

namespace com.CydaLix.Taskbar.Image
{
    /// <summary>
    /// Fetches the security string image of one kind for a user from a configured server and shows
    /// it stretched to the control's size.
    /// </summary>
    public class SwivelImage : PictureBox
    {
        private readonly Settings settings;

        public SwivelImage(Settings settings)
        {
            this.settings = settings;
            // The user name starts from the settings but can be changed per instance; the settings
            // object is kept, so each refresh sees the current server list.
            Username = settings.Username;
            ServerName = "";
            Dock = DockStyle.Fill;
            SizeMode = PictureBoxSizeMode.StretchImage;
        }

        /// <summary>
        /// Raised when a loaded image differs in size from the one before.
        /// </summary>
        public event Action ImageChanged;

        /// <summary>
        /// Raised once for each failed refresh.
        /// </summary>
        public event EventHandler<SwivelErrorEventArgs> ImageError;

        /// <summary>
        /// The server to ask; empty asks the configured servers in list order until one answers.
        /// </summary>
        public string ServerName { get; set; }

        public string Username { get; set; }

        public ImageType ImageType { get; set; }

        public int OriginalWidth { get; private set; }

        public int OriginalHeight { get; private set; }

        public void RefreshImage()
        {
            Exception error = null;
            // The first success returns, so a later server is contacted only after every earlier
            // one has thrown.
            foreach (ServerSettings server in settings)
            {
                // With a ServerName set, only a server with exactly that name is tried; if none
                // matches, error stays null and neither event fires.
                if (ServerName != "" && server.Name != ServerName)
                {
                    continue;
                }
                try
                {
                    ShowImage(Download(server));
                    return;
                }
                catch (Exception e)
                {
                    // Only the last exception is kept; each new failure overwrites the one before.
                    error = e;
                }
            }
            if (error != null && ImageError != null)
            {
                ImageError(this, new SwivelErrorEventArgs(error));
            }
        }

        private byte[] Download(ServerSettings server)
        {
            // passmark maps to StringRequestUrl, index to IndexUrl, and turing or any other value
            // to ImageUrl.
            string url = ImageType == ImageType.index ? server.IndexUrl
                : ImageType == ImageType.passmark ? server.StringRequestUrl : server.ImageUrl;
            // The name is percent-escaped, so "a b&c" is sent as "a%20b%26c"; a null Username
            // sends an empty value.
            var request = (HttpWebRequest)WebRequest.Create(url + "?username=" + Uri.EscapeDataString(Username ?? ""));
            // With the automatic proxy the request keeps its default proxy; otherwise NoProxy
            // removes the proxy, or the given address is used.
            if (!server.UseAutomaticProxy)
            {
                request.Proxy = server.NoProxy ? null : new WebProxy(server.Proxy);
            }
            if (server.SslEnabled)
            {
                // SecurityProtocol is process-wide, so this server's TLS choice also applies to
                // later connections to other servers.
                ServicePointManager.SecurityProtocol = server.TlsType;
                if (settings.PermitSelfSigned)
                {
                    // Only a certificate with no errors, or with chain errors alone, is accepted;
                    // a name mismatch, or chain errors combined with another error, still fails.
                    request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                        errors == SslPolicyErrors.None || errors == SslPolicyErrors.RemoteCertificateChainErrors;
                }
            }
            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (var data = new MemoryStream())
            {
                // The whole body is read into memory, so the response and stream are closed before
                // the bitmap is decoded.
                stream.CopyTo(data);
                return data.ToArray();
            }
        }

        private void ShowImage(byte[] data)
        {
            // The MemoryStream is left open because GDI+ needs a bitmap's source stream for as
            // long as the bitmap is used.
            var image = new Bitmap(new MemoryStream(data));
            // The sizes start at 0, so the first image loaded always counts as changed.
            bool changed = image.Width != OriginalWidth || image.Height != OriginalHeight;
            OriginalWidth = image.Width;
            OriginalHeight = image.Height;
            Image = image;
            if (changed && ImageChanged != null)
            {
                ImageChanged();
            }
        }
    }
}
