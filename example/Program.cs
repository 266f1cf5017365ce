// The host: starts the game, then reads commands from standard input, one a line.
using System;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            GameHost.Boot();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                GameHost.Run(line);
            }
        }
    }
}
