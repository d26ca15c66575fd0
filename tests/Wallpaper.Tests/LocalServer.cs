/*
 * Serves the wallpaper tests over HTTP on a loopback port: a JSON list of two images whose URLs
 * point back at the server, and a fixed byte body for each image name. The Failing and
 * WithoutImages switches are read on every request and make it answer with an error or with a list
 * that has no images.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Wallpaper.Tests
{
    /// <summary>
    /// A small HTTP server on 127.0.0.1 serving an image list of two images and their bytes.
    /// </summary>
    internal sealed class LocalServer
    {
        private readonly HttpListener _listener = new HttpListener();

        public string BaseUrl { get; }
        public bool Failing { get; set; }
        public bool WithoutImages { get; set; }

        public LocalServer()
        {
            // Port 0 lets the system choose a free port, which is read back and released for
            // HttpListener to bind.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            Task.Run(Serve);
        }

        public static byte[] ImageBytes(string name) => Encoding.UTF8.GetBytes("image " + name);

        private async Task Serve()
        {
            while (true)
            {
                var context = await _listener.GetContextAsync();
                var path = context.Request.Url!.AbsolutePath;
                byte[] body;
                // Failing takes precedence for every path, giving status 500 with a text body.
                if (Failing)
                {
                    context.Response.StatusCode = 500;
                    body = Encoding.UTF8.GetBytes("failure");
                }
                else if (path == "/images" && WithoutImages)
                {
                    body = Encoding.UTF8.GetBytes("{}");
                }
                else if (path == "/images")
                {
                    body = Encoding.UTF8.GetBytes("{\"images\":[" +
                        $"{{\"startdate\":\"20261214\",\"url\":\"{BaseUrl}img/one.jpg\",\"title\":\"One\"}}," +
                        $"{{\"startdate\":\"20261213\",\"url\":\"{BaseUrl}img/two.jpg\",\"title\":\"Two\"}}]}}");
                }
                else
                {
                    // Any other path is treated as an image: /img/two.jpg yields
                    // ImageBytes("two.jpg"), which the tests compare with the saved file.
                    body = ImageBytes(path.Substring("/img/".Length));
                }
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        }
    }
}
