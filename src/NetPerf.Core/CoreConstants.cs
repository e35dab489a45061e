/*
 * Holds one shared string constant, PIPE_NAME, for code that refers to the pipe by name.
 */
namespace NetPerf.Core
{
    public static class CoreConstants
    {
        public const string  PIPE_NAME = "NetPerfPipeV1";
    }
}
