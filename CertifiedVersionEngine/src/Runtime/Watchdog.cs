/*
 * Runs as a hosted background loop that ties this engine's lifetime to another application. It
 * first takes the engine's named mutex. It then writes a config file named after that mutex,
 * holding the mutex id, the web server port and the certificate thumbprint. Every three seconds it
 * checks whether the triggering app's mutex still exists. When that app is gone, or the host asks
 * to stop, it deletes the config file, releases the mutex and exits the process with code 0.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CertifiedVersionEngine.Configuration;
using CertifiedVersionEngine.FileSystem;
using CertifiedVersionEngine.Models;
using CertifiedVersionEngine.Mutex;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace CertifiedVersionEngine.Runtime
{
    public class Watchdog : BackgroundService
    {
        private readonly IFileSystemClient _fileSystemClient;
        private readonly IMutexHandler _mutexHandler;
        private readonly IShutdown _shutdown;
        private readonly RuntimeConfiguration _runtimeConfiguration;
        private readonly string _runtimeConfigFilePath;
        private readonly WebServerConfiguration _webServerConfiguration;

        public Watchdog(IFileSystemClient fileSystemClient, IMutexHandler mutexHandler, 
                        IShutdown shutdown, InitializeData initializeData,
                        RuntimeConfiguration runtimeConfiguration, WebServerConfiguration webServerConfiguration)
        {
            _fileSystemClient = fileSystemClient;
            // The file name comes from the mutex id; for example, id "abc" gives
            // "<UserFilesPath>/abc.config".
            _runtimeConfigFilePath = Path.Combine(
                initializeData.UserFilesPath,
                $"{runtimeConfiguration.EngineMutexId}.config");
            _mutexHandler = mutexHandler;
            _shutdown = shutdown;
            _runtimeConfiguration = runtimeConfiguration;
            _webServerConfiguration = webServerConfiguration;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            using System.Threading.Mutex engineAppMutex = _mutexHandler.CreateMutex(_runtimeConfiguration.EngineMutexId);
            // Without the mutex the method throws before writing the config file, so no file is
            // left behind.
            if (engineAppMutex == null)
            {
                throw new InvalidOperationException("Unable to set up engine mutex.");
            }
            
            // The file is written only after the mutex is held.
            _fileSystemClient.SaveConfigFile(_runtimeConfigFilePath,
                                             _runtimeConfiguration.EngineMutexId,
                                             _webServerConfiguration.Port,
                                             _webServerConfiguration.Certificate.Thumbprint);

            while (!stoppingToken.IsCancellationRequested)
            {
                // With a debugger attached, the triggering app's absence is ignored and only
                // cancellation ends the loop.
                if (!_mutexHandler.TriggeringAppRunning(_runtimeConfiguration.TriggeringAppMutexId) && !System.Diagnostics.Debugger.IsAttached)
                {
                    break;
                }
                // Cancellation ends the delay without throwing, so a stopping host still runs the
                // cleanup below.
                await Task.Delay(TimeSpan.FromSeconds(3), stoppingToken).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
            }

            Log.Debug("CertifiedVersionEngine.exe will shut down.");

            // Cleanup order: the config file is removed while the mutex is still held, then the
            // mutex is released, then the process exits.
            RemoveConfigFile();
            _mutexHandler.ReleaseMutex(engineAppMutex);
            _shutdown.Exit(0);
        }

        /// <summary>
        /// Only an IOException is caught and logged here; any other exception from the delete
        /// propagates and skips the mutex release and exit.
        /// </summary>
        private void RemoveConfigFile()
        {
            try
            {
                _fileSystemClient.DeleteFile(_runtimeConfigFilePath);
            }
            catch (IOException)
            {
                Log.Information($"Couldn't delete config file: '{_runtimeConfigFilePath}'");
            }
        }
    }
}
