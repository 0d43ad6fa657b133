// Stand-in for WiX's Burn engine: starts the bootstrapper application named by
// BootstrapperCore.config, as Burn's managed host does, over the bundle definition beside this exe.
using System;
using System.IO;
using System.Threading;

namespace Burn
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            var directory = AppDomain.CurrentDomain.BaseDirectory;
            var config = Path.Combine(directory, "BootstrapperCore.config");
            // Like Burn's host, the application runs in a domain configured by BootstrapperCore.config.
            if (AppDomain.CurrentDomain.SetupInformation.ConfigurationFile != config)
            {
                var setup = new AppDomainSetup { ApplicationBase = directory, ConfigurationFile = config };
                return AppDomain.CreateDomain("BootstrapperApplication", null, setup).ExecuteAssembly(typeof(Program).Assembly.Location, args);
            }

            var definition = Environment.GetEnvironmentVariable("BURN_BUNDLE") ?? Path.Combine(directory, "bundle.xml");
            var state = Environment.GetEnvironmentVariable("BURN_STATE") ?? Path.Combine(directory, "bundle.state.xml");
            var engine = new StandInEngine(definition, state);
            engine.Start(StandInEngine.CreateCommand(args), directory);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
