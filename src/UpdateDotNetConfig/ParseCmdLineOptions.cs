/*
 * Declares the two required command-line options and the help switch, which the Plossum
 * CommandLine parser fills in from the arguments before Program reads them.
 */
using System;
using Plossum.CommandLine;

namespace UpdateDotNetConfig
{
    [CommandLineManager(ApplicationName = "\nUpdateDotNetConfig",
                            Copyright = "Copyright(c) 2008 ZalveTor\n" +
                            "\n" +
                            "C5: Copenhagen Comprehensive Collection Classes for CLI \n" +
                            "Copyright(c) 2003-2007 Jane Sample and John Example\n" +
                            "\n"  +
                            "Plossum CommandLine\n" +
                            "Copyright(c) 2007 Alex Placeholder")]
    internal class ParseCmdLineOptions
    {
        private string mFragments;
        private string mAction;

        /// <summary>
        /// MinOccurs = 1 makes the parser report an error when the option is absent, and Program
        /// checks for that through HasErrors.
        /// </summary>
        [CommandLineOption(Description = "Specifies fragments location",
                           MinOccurs = 1)]
        public string Fragments
        {
            get { return mFragments; }
            set
            {
                // An empty value is refused by throwing InvalidOptionValueException, so mFragments
                // is not set from it.
                if (string.IsNullOrEmpty(value))
                    throw new InvalidOptionValueException(
                        "The location of fragments must not be empty.", false);
                mFragments = value;
            }
        }

        /// <summary>
        /// Only add, remove and replace match a branch in Updater; any other non-empty text passes
        /// this check, and Updater makes no add, remove or replace change for it.
        /// </summary>
        [CommandLineOption(Description = "Specifies the action [add, remove, replace]",
                           MinOccurs = 1)]
        public string Action
        {
            get { return mAction; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    throw new InvalidOptionValueException(
                        "The action must not be empty.", false);
                mAction = value;
            }
        }

        [CommandLineOption(Description = "Displays this help information")]
        public bool Help = false;
    }
}
