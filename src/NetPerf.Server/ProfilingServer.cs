/*
 * Hosts a single message receiver as a WCF service on a fixed local named pipe. The host is kept
 * in static fields so that Start, IsRunning and Stop all work on it. Stop only works after Start,
 * because it closes the stored host.
 */
using System;
using System.ServiceModel;
using NetPerf.Core.Interfaces;

namespace NetPerf.Server
{
    [CLSCompliant(false)]
    public static class ProfilingServer
    {
        public static void Start(IMessageProcessor proc)
        {
            _receiver = new MessageReciever(proc);
            _host = new ServiceHost(_receiver);
            _host.AddServiceEndpoint(typeof(IMessagingContract), new NetNamedPipeBinding(), @"net.pipe://localhost/netperf_localpipe_to_perfserver");
            _host.Open();
        }
        public static bool IsRunning {
            // This is true only after Open succeeds and before Stop clears the host.
            get { return _host != null && _host.State == CommunicationState.Opened; }
        }

        public static void Stop()
        {
            _host.Close();
            _host = null;
            _receiver = null;
        }

        private static ServiceHost _host;
        private static IMessagingContract _receiver;
    }
}
