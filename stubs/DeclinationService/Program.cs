// Starts the stand-in of the online magnetic-declination web service on 127.0.0.1 at the port
// given on the command line, until it is stopped.
using System;
using System.Threading;

namespace DeclinationService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new DeclinationServer(int.Parse(args[0]));
            Console.WriteLine("Declination service stand-in listening on http://127.0.0.1:" + server.Port + "/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
