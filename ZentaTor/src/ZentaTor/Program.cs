using System;
using GalviVia;

namespace ZentaTor
{
    /// <summary>
    /// Creates the GalviVia API in process (as COM would), logs in as ZentaTor and runs the command
    /// of each line read from standard input until the input ends.
    /// </summary>
    public static class Program
    {
        const string LoginName = "ZentaTor";

        public static void Main()
        {
            using (var api = new GalviViaManager())
            {
                api.Initialize(LoginName);
                var parser = new CommandParser(api);

                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    Action command = parser.GetCommand(line);
                    if (command == null)
                        continue;

                    try
                    {
                        command();
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(line.Trim() + ": " + ex.Message);
                    }
                }
            }
        }
    }
}
