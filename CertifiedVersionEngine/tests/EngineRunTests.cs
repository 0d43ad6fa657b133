/*
 * Runs the real host end to end against a product simulated by a thread that holds a named mutex.
 * The test waits for the engine to write <engineMutexId>.config into the user files folder and
 * checks its contents. It then lets the product exit and expects the engine to report exit code 0
 * through the replaced IShutdown and to have deleted the file. The theory repeats this with the
 * host stopped before the product exits.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CertifiedVersionEngine.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CertifiedVersionEngine.Tests
{
    public class EngineRunTests
    {
        private class RecordingShutdown : IShutdown
        {
            /// <summary>
            /// TrySetResult keeps only the first exit code if Exit is called again.
            /// </summary>
            public readonly TaskCompletionSource<int> ExitCode = new();
            public void Exit(int exitCode) => ExitCode.TrySetResult(exitCode);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task Engine_PublishesConfigFileWhileProductRuns_ThenRemovesItAndExits(bool hostStops)
        {
            var userFiles = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            var productMutexId = "product-" + Guid.NewGuid();
            var engineMutexId = "engine-" + Guid.NewGuid();
            using var productHolds = new ManualResetEventSlim();
            using var productExits = new ManualResetEventSlim();
            var product = new Thread(() =>
            {
                // The mutex is owned from creation, and a mutex must be released by the thread
                // that owns it, so the product runs on its own dedicated thread rather than as a
                // task.
                using var mutex = new System.Threading.Mutex(true, productMutexId);
                productHolds.Set();
                productExits.Wait();
                mutex.ReleaseMutex();
            });
            product.Start();
            productHolds.Wait();

            var shutdown = new RecordingShutdown();
            using var host = Program.CreateHostBuilder(new[]
                {
                    "--RuntimeConfiguration:TriggeringAppMutexId=" + productMutexId,
                    "--RuntimeConfiguration:EngineMutexId=" + engineMutexId,
                    "--InitializeData:UserFilesPath=" + userFiles
                })
                .ConfigureServices(services => services.AddSingleton<IShutdown>(shutdown))
                .Build();
            await host.StartAsync();

            var configFile = Path.Combine(userFiles, engineMutexId + ".config");
            // Polls up to 50 times at 100 ms, about five seconds, for the file to appear.
            for (int i = 0; i < 50 && !File.Exists(configFile); i++)
            {
                await Task.Delay(100);
            }

            var config = JObject.Parse(File.ReadAllText(configFile));
            Assert.Equal(engineMutexId, (string)config["EngineMutexId"]);
            Assert.Equal(5443, (int)config["Port"]);
            // A thumbprint is the SHA-1 hash as 40 uppercase hex digits.
            Assert.Matches("^[0-9A-F]{40}$", (string)config["Thumbprint"]);
            Assert.False(shutdown.ExitCode.Task.IsCompleted);

            if (hostStops)
            {
                // With the host already stopped, the engine must still remove the file and exit
                // once the product releases its mutex.
                await host.StopAsync();
            }

            productExits.Set();
            Assert.Equal(0, await shutdown.ExitCode.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.False(File.Exists(configFile));
            await host.StopAsync();
        }
    }
}
