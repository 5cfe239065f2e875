// The host program: the phone's part, played on this machine. Reads commands, one a line, from
// standard input (see README.md) and runs each.
using System;

namespace PhoneHost
{
    public static class Program
    {
        public static int Main()
        {
            var phone = new Phone();
            string line;
            while ((line = Console.ReadLine()) != null && phone.Run(line))
            {
            }
            return phone.ExitCode;
        }
    }
}
