using System;
using NetPerf.Common;
using NetPerf.Common.Instrumentation;

namespace NetPerf.Server
{
    internal static class Program
    {
        /// <summary>
        /// Prints the messages of instrumented programs, with method names from the instrumentation data file
        /// (the saved.xml that 'netperf instrument' writes), until Enter is pressed.
        /// </summary>
        private static int Main(string[] args)
        {
            // Any argument count other than exactly one leaves data null, which prints the usage
            // text.
            var data = args.Length == 1 ? InstrumentationDataSerializer.Read(FilePath.Parse(args[0])) : null;
            if (data == null || data.HasError)
            {
                Console.WriteLine("usage: NetPerf.Server INSTRUMENTATION-DATA-FILE");
                // Tells a missing argument apart from a file that was found but could not be read.
                Console.WriteLine(data == null ? "The instrumentation data file is missing." : "Unable to read the instrumentation data: " + data.ErrorMessage);
                return 1;
            }
            // The message processor resolves method names from this data. If Start throws, Main
            // has no handler for it.
            ProfilingServer.Start(new PrintStringMessageProcessor(Console.WriteLine, data.Data));
            Console.WriteLine("NetPerf server is running. Press Enter to stop.");
            Console.ReadLine();
            // Reached only after Enter; the host serves messages for the whole wait above.
            ProfilingServer.Stop();
            return 0;
        }
    }
}
