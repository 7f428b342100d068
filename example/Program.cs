using System;

namespace SmartContainerRouting.Example
{
    /// <summary>Reads one player action per line until "quit" or the end of input.</summary>
    public static class Program
    {
        public static void Main()
        {
            var host = new ExampleHost();
            string line;
            while (!host.Finished && (line = Console.ReadLine()) != null)
            {
                host.Execute(line);
            }

            host.Quit();
        }
    }
}
