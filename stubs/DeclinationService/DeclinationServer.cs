// Stand-in of the online magnetic-declination web service that the app's third model asks. It
// listens on a loopback port and answers a declination request (also one sent to it as to a proxy,
// with the full address in its request line) with the XML the app reads, computed for the
// requested latitude and longitude by the app's own MagneticVariationModel with IGRF-11.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Resources;
using System.Xml.Linq;

namespace DeclinationService
{
    public sealed class DeclinationServer : IDisposable
    {
        private readonly TcpListener listener;

        /// <summary>Starts listening on 127.0.0.1 at the port (0: a free one).</summary>
        public DeclinationServer(int port)
        {
            this.listener = new TcpListener(IPAddress.Loopback, port);
            this.listener.Start();
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)this.listener.LocalEndpoint).Port; } }

        public void Dispose() { this.listener.Stop(); }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = this.listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                using (client)
                using (var stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    var target = reader.ReadLine()?.Split(' ').ElementAtOrDefault(1) ?? "/";
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    var body = Encoding.UTF8.GetBytes(Answer(new Uri(new Uri("http://localhost"), target)).ToString());
                    var head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(head, 0, head.Length);
                    stream.Write(body, 0, body.Length);
                }
            }
        }

        /// <summary>The service's reply: a result element, or an error one for a position it can't take.</summary>
        internal static XElement Answer(Uri request)
        {
            var query = HttpUtility.ParseQueryString(request.Query);
            double latitude, longitude;
            if (!double.TryParse(query["lat1"], NumberStyles.Float, CultureInfo.InvariantCulture, out latitude) || Math.Abs(latitude) > 90
                || !double.TryParse(query["lon1"], NumberStyles.Float, CultureInfo.InvariantCulture, out longitude) || Math.Abs(longitude) > 180)
            {
                return new XElement("maggridresult", new XElement("error", "lat1 must be within -90..90 and lon1 within -180..180"));
            }
            var now = DateTime.UtcNow;
            var file = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Data", "IGRF11.COF"));
            var result = new MagneticVariationModel(new StreamResourceInfo(file, null)).Calc_MagVar(now, latitude, longitude, 0);
            Func<double, string> text = v => v.ToString("0.#####", CultureInfo.InvariantCulture);
            return new XElement("maggridresult",
                new XElement("model", "IGRF11"),
                new XElement("result",
                    new XElement("date", text(now.Year + (now.DayOfYear - 1) / 365.25)),
                    new XElement("latitude", text(latitude)),
                    new XElement("longitude", text(longitude)),
                    new XElement("declination", new XAttribute("units", "Deg"), text(result.Declination)),
                    new XElement("declination_sv", new XAttribute("units", "Min"), text(result.DecChangeYear))));
        }
    }
}
