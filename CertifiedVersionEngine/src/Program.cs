/*
 * Starts the engine as a generic host. Main sets a console Serilog logger, builds the host, then
 * in a scope creates the store's database if needed and loads the product's policies once, before
 * Run blocks until shutdown. CreateHostBuilder binds settings from configuration sections, fills
 * in defaults, registers the services as singletons and adds the Watchdog hosted service; the
 * registry client and version engine are registered only on Windows. Tests call CreateHostBuilder
 * directly and add their own registrations after it.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using CertifiedVersionEngine.APIClient;
using CertifiedVersionEngine.Client;
using CertifiedVersionEngine.Client.UsageData;
using CertifiedVersionEngine.Configuration;
using CertifiedVersionEngine.FileSystem;
using CertifiedVersionEngine.Models;
using CertifiedVersionEngine.Mutex;
using CertifiedVersionEngine.NotificationLimiter;
using CertifiedVersionEngine.PolicyHandler;
using CertifiedVersionEngine.Process;
using CertifiedVersionEngine.Runtime;
using CertifiedVersionEngine.Services;
using CertifiedVersionEngine.Services.Interfaces;
using CertifiedVersionEngine.Store;
using CertifiedVersionEngine.VersionEngine;
using CertifiedVersionEngine.WindowsVersion;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace CertifiedVersionEngine
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Log.Logger = new LoggerConfiguration().MinimumLevel.Debug().WriteTo.Console().CreateLogger();

            using var host = CreateHostBuilder(args).Build();
            using (var scope = host.Services.CreateScope())
            {
                // EnsureCreated creates the database and its schema only when the database does
                // not exist, and it runs before policies are loaded.
                scope.ServiceProvider.GetRequiredService<CveDataStoreContext>().Database.EnsureCreated();
                var initializeData = scope.ServiceProvider.GetRequiredService<InitializeData>();
                // Policies load once, synchronously, before the host starts; an exception here
                // ends Main before Run is reached.
                scope.ServiceProvider.GetRequiredService<IProductPolicyClient>().LoadPolicies(
                    initializeData.InternetAccessRestricted, initializeData.DefaultPolicyPath, initializeData.UserFilesPath,
                    initializeData.ProductId, initializeData.ProductVersion);
            }

            // Run blocks until the host stops; the using then disposes it.
            host.Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args)
        {
            return Host.CreateDefaultBuilder(args)
                .UseContentRoot(AppContext.BaseDirectory)
                .ConfigureServices((context, services) =>
                {
                    var configuration = context.Configuration;
                    // A missing section binds to null, so a default object stands in;
                    // RuntimeConfiguration and NotificationConfig get the same treatment.
                    var initializeData = configuration.GetSection(nameof(InitializeData)).Get<InitializeData>() ?? new InitializeData();
                    var runtimeConfiguration = configuration.GetSection(nameof(RuntimeConfiguration)).Get<RuntimeConfiguration>() ?? new RuntimeConfiguration();
                    // Without a configured id each process gets a fresh Guid; tests pass a fixed
                    // one through --RuntimeConfiguration:EngineMutexId on the command line.
                    runtimeConfiguration.EngineMutexId ??= Guid.NewGuid().ToString();
                    var webServerConfiguration = new WebServerConfiguration
                    {
                        Port = configuration.GetValue<int>("WebServerConfiguration:Port"),
                        Certificate = CreateSelfSignedCertificate()
                    };

                    // The watchdog ends the process itself; the host must not wait long for it.
                    services.Configure<HostOptions>(options => options.ShutdownTimeout = TimeSpan.FromSeconds(1));
                    // The very instances bound above are the ones every consumer receives.
                    services.AddSingleton(initializeData);
                    services.AddSingleton(runtimeConfiguration);
                    services.AddSingleton(webServerConfiguration);
                    services.AddSingleton(configuration.GetSection(nameof(ProductPolicyClientOptions)).Get<ProductPolicyClientOptions>());
                    services.AddSingleton(configuration.GetSection(nameof(NotificationConfig)).Get<NotificationConfig>() ?? new NotificationConfig());
                    services.Configure<AuthenticodeOptions>(configuration.GetSection(nameof(AuthenticodeOptions)));
                    // The license model and type used for rule evaluation come from
                    // InitializeData.
                    services.AddSingleton(new RuleEvaluationSettings(initializeData.LicenseModel, initializeData.LicenseType));

                    // As a singleton, one store context serves the whole process.
                    services.AddSingleton<CveDataStoreContext>();
                    services.AddSingleton<IMutexHandler, MutexHandler>();
                    services.AddSingleton<IOsInfo, OsInfo>();
                    services.AddSingleton<IRuntimeInfo, RuntimeInfo>();
                    services.AddSingleton<IShutdown, Shutdown>();
                    services.AddSingleton<IProcessClient, ProcessClient>();
                    services.AddSingleton<IFileSystemClient, FileSystemClient>();
                    services.AddSingleton<IApiClient, ApiClient>();
                    services.AddSingleton<IUsageDataService, LogUsageDataService>();
                    services.AddSingleton<IAuthenticodeService, AuthenticodeService>();
                    services.AddSingleton<IRuleNotificationRepository, RuleNotificationRepository>();
                    services.AddSingleton<INotificationLimitHandler, NotificationLimitHandler>();
                    services.AddSingleton<IPolicyDataStore, PolicyDataStore>();
                    services.AddSingleton<IProductPolicyClient, ProductPolicyClient>();
                    services.AddSingleton<IRuleEvaluator, RuleEvaluator>();
                    // Elsewhere IVersionEngine has no registration, so a service that needs it
                    // cannot be resolved there.
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        services.AddSingleton<IWindowsRegistryClient, WindowsRegistryClient>();
                        services.AddSingleton<IVersionEngine, WindowsVersionEngine>();
                    }

                    // Hosted services start when the host starts; Watchdog is the only one
                    // registered here.
                    services.AddHostedService<Watchdog>();
                });
        }

        private static X509Certificate2 CreateSelfSignedCertificate()
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            // The one-day backdating keeps the certificate valid for clients whose clocks run
            // slightly behind; the returned certificate carries its private key.
            return request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        }
    }
}
