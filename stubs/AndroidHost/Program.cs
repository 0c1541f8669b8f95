// The phone for the Android head: starts MainActivity on a device folder, prints the screen and reads one command a line.
using System;
using System.IO;
using System.Text;

namespace AndroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var device = Environment.GetEnvironmentVariable("LANROREN_DEVICE");
            device = Path.GetFullPath(string.IsNullOrEmpty(device) ? "device" : device);
            Environment.SetEnvironmentVariable("HOME", device);
            Console.OutputEncoding = Encoding.UTF8;

            var phone = new Phone(Console.Out);
            phone.Start(device);
            Console.WriteLine(phone.Screen());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                Console.WriteLine("> " + line);
                if (!phone.Do(line))
                {
                    break;
                }
                Console.WriteLine(phone.Screen());
            }
            phone.Quit();
            return 0;
        }
    }
}
