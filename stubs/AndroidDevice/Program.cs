// Stand-in for the Android phone: starts the installed app and takes the user's commands, one a line.
using System;

namespace AndroidDevice
{
    public static class Program
    {
        public static void Main()
        {
            var phone = new Phone();
            phone.Launch();
            string line;
            while ((line = Console.In.ReadLine()) != null && line.Trim() != "quit")
            {
                phone.Run(line);
            }
            phone.Run("quit");
        }
    }
}
