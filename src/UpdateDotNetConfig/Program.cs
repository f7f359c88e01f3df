/*
 * Parses the command line, prints the header, then either shows help, reports parse errors, or
 * hands the fragments folder and action to Updater.
 */
using System;

namespace UpdateDotNetConfig
{
    class Program
    {
        static int Main(string[] args)
        {
            ParseCmdLineOptions options = new ParseCmdLineOptions();
            Plossum.CommandLine.CommandLineParser parser = new Plossum.CommandLine.CommandLineParser(options);

            parser.Parse();
            Console.WriteLine(parser.UsageInfo.GetHeaderAsString(78));
            // Help is checked before errors, so asking for help exits with 0 even when the
            // required options are missing.
            if (options.Help)
            {
                Console.WriteLine(parser.UsageInfo.GetOptionsAsString(78));
                return 0;
            }

            if (parser.HasErrors)
            {
                Console.WriteLine(parser.UsageInfo.GetErrorsAsString(78));
                return -1;
            }

            Updater updater = new Updater();
            updater.ProcessFragments(options.Fragments, options.Action);

            return 0;
        }
  
    }
}
