// Stand-in for the telemetry service client: nothing is sent anywhere; each tracked exception is
// written to standard error with the name of the assembly that reports it.
using System;
using System.Reflection;

namespace TelmetryInfra
{
    public class HostTelemetryClient
    {
        private readonly string _source;

        public HostTelemetryClient(Assembly assembly)
        {
            _source = assembly.GetName().Name;
        }

        public void TrackException(Exception ex)
        {
            Console.Error.WriteLine($"[{_source}] {ex}");
        }
    }
}
