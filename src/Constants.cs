/*
 * Shared IIS registry key path and command-line option pattern.
 */
using System;

namespace SNIChecker
{
    public static class Constants
    {
        public const String INETSTPREGKEY = @"SOFTWARE\Microsoft\InetStp";
        public const string COMMANDLINEREGEXPATTERN = @"\-([a-zA-Z]*):(.*)";
    }
}
