/*
 * IOsInfo uses the framework's Architecture, IRuntimeInfo the engine's own enum; IShutdown exits
 * with a code and is replaced in tests.
 */
using System.Runtime.InteropServices;

namespace CertifiedVersionEngine.Runtime
{
    public interface IOsInfo
    {
        Architecture OsArchitecture();
        bool IsOsPlatform(OSPlatform osPlatform);
    }

    public interface IRuntimeInfo
    {
        DataModel.Enums.Architecture OsArchitecture { get; }
        OSPlatform OsPlatform { get; }
    }

    public interface IShutdown
    {
        void Exit(int exitCode);
    }
}
