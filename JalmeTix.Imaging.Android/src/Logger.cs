/*
 * Prints each message to standard output, prefixed with the class name in brackets.
 */
using System;

using JalmeTix.Imaging.Logging;

namespace JalmeTix.Imaging.Android
{
    public class Logger : ILogger
    {
        public void Log(string classname,  string message)
        {
            Console.WriteLine("[" + classname + "] " + message);
		}
    }
}
