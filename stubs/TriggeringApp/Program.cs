// Stand-in for the desktop product that starts the engine: it holds a named mutex, starts the
// engine with that mutex id and a user files folder, prints the config file the engine writes,
// and releases the mutex when Enter is pressed; the engine then removes the file and exits.
using System.Diagnostics;

var userFilesPath = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "cve-user-files"));
Directory.CreateDirectory(userFilesPath);
var triggeringAppMutexId = "TriggeringApp-" + Guid.NewGuid();
var engineMutexId = "Engine-" + Guid.NewGuid();

using var mutex = new Mutex(true, triggeringAppMutexId);
var engine = Process.Start("dotnet", new[]
{
    Path.Combine(AppContext.BaseDirectory, "CertifiedVersionEngine.dll"),
    "--RuntimeConfiguration:TriggeringAppMutexId=" + triggeringAppMutexId,
    "--RuntimeConfiguration:EngineMutexId=" + engineMutexId,
    "--InitializeData:UserFilesPath=" + userFilesPath
});

var configFilePath = Path.Combine(userFilesPath, engineMutexId + ".config");
while (!File.Exists(configFilePath) && !engine.HasExited)
{
    Thread.Sleep(200);
}

Thread.Sleep(200);
Console.WriteLine($"Engine config file '{configFilePath}':");
Console.WriteLine(File.Exists(configFilePath) ? File.ReadAllText(configFilePath) : "(none: the engine exited)");
Console.WriteLine("Press Enter to close the product.");
Console.ReadLine();

mutex.ReleaseMutex();
engine.WaitForExit();
Console.WriteLine($"Engine exited with code {engine.ExitCode}; config file present: {File.Exists(configFilePath)}.");
