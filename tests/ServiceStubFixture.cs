/*
 * An xUnit collection fixture. It runs the stub service under mono on a free loopback port and
 * waits for its first output line as the sign that it is up. It then points each client's URL
 * environment variable at a path on the stub, and Dispose kills the process. ServiceStubCollection
 * ties the fixture to the "stub" collection, so the classes in it share one stub and don't run in
 * parallel.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts stubs/ServiceStub on a free port for the tests that talk to a service, and points
    /// the clients' environment variables at it.
    /// </summary>
    public sealed class ServiceStubFixture : IDisposable
    {
        readonly Process process;

        public string BaseUrl { get; }

        public ServiceStubFixture()
        {
            // Port 0 lets the system pick a free port; the listener is stopped again so the stub
            // can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/ServiceStub/bin/Debug/net48/ServiceStub.exe"));
            process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {port}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Mono forbids mixing ReadLine with BeginOutputReadLine: wait for the first line here.
            var listening = new ManualResetEventSlim();
            // Any line sets the event. So does the null data raised when the stream ends, so a
            // stub that exits also ends the wait.
            process.OutputDataReceived += (s, e) => listening.Set();
            process.BeginOutputReadLine();
            // The constructor continues after 30 seconds whether or not a line arrived.
            listening.Wait(TimeSpan.FromSeconds(30));
            BaseUrl = $"http://127.0.0.1:{port}/";
            Environment.SetEnvironmentVariable("PlayerAccountApiUrl_1", BaseUrl + "accountinfo/");
            Environment.SetEnvironmentVariable("MediaServiceUrl", BaseUrl + "media/");
            Environment.SetEnvironmentVariable("PlayerAccessServiceUrl", BaseUrl + "playeraccess/");
            Environment.SetEnvironmentVariable("LegacyServiceUrl", BaseUrl + "legacy/");
            Environment.SetEnvironmentVariable("LoggingServiceUrl", BaseUrl + "logging/");
        }

        public void Dispose()
        {
            // Kill throws when the process has already exited; that exception is ignored.
            try { process.Kill(); } catch { }
        }
    }

    [CollectionDefinition("stub")]
    public class ServiceStubCollection : ICollectionFixture<ServiceStubFixture>
    {
    }
}
