// Stand-in for the card payment integration's configuration, read from Payments.settings beside this assembly.
using System;
using System.IO;
using System.Linq;

namespace Sage.Intergration.SagePay.Payments
{
    public class ServerInfo
    {
        public string SagePayLandingPage { get; set; }
    }

    public class Configuration
    {
        public Configuration()
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(Configuration).Assembly.Location), "Payments.settings");
            var settings = File.ReadAllLines(file)
                .Where(l => l.Contains('='))
                .ToDictionary(l => l.Substring(0, l.IndexOf('=')).Trim(), l => l.Substring(l.IndexOf('=') + 1).Trim());
            ServerInfo = new ServerInfo { SagePayLandingPage = settings["SagePayLandingPage"] };
        }

        public ServerInfo ServerInfo { get; private set; }
    }
}
