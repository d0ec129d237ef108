using NLog;
using TelmetryInfra;

namespace ToolboxOne.Common
{
    /// <summary>
    /// A tool that ToolboxOne starts: the start hands it its parsed option object and exits with
    /// what it returns.
    /// </summary>
    public abstract class ToolExecutorBase
    {
        protected static readonly Logger _log = LogManager.GetCurrentClassLogger();
        protected static readonly HostTelemetryClient _telemetryClient = new HostTelemetryClient(typeof(ToolExecutorBase).Assembly);

        public abstract string Author();
        public abstract string ToolDescription { get; }
        protected abstract void ConfigSpecificOptions(object option);
        protected abstract int Execute();

        public int Run(object option)
        {
            ConfigSpecificOptions(option);
            return Execute();
        }
    }
}
