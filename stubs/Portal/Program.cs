// Stand-in for the backend portal server (not to be had): entry point that reads the address and the
// seed file from the settings and runs the server until stopped.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;

namespace Portal
{
    public static class Program
    {
        public const string DefaultUrl = "http://127.0.0.1:5180";

        public static void Main(string[] args)
        {
            var url = ArgValue(args, "--urls") ?? Environment.GetEnvironmentVariable("PORTAL_URL") ?? DefaultUrl;
            var seed = Environment.GetEnvironmentVariable("PORTAL_SEED");
            if (string.IsNullOrWhiteSpace(seed))
            {
                seed = Path.Combine(AppContext.BaseDirectory, "seed.json");
            }

            var app = PortalServer.Create(url, seed);
            app.Run();
        }

        private static string ArgValue(string[] args, string name)
        {
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == name && i + 1 < args.Length)
                {
                    return args[i + 1];
                }

                if (args[i].StartsWith(name + "=", StringComparison.Ordinal))
                {
                    return args[i].Substring(name.Length + 1);
                }
            }

            return null;
        }
    }
}
