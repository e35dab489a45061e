/*
 * Holds the fixed local named-pipe address the client uses to reach the perf server.
 */
namespace NetPerf.Client
{
    public static class Constants
    {
        public const string NamedPipeServerUri =
            "net.pipe://localhost/netperf_localpipe_to_perfserver";
    }
}
