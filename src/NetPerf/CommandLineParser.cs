/*
 * Walks a string array of command-line arguments one position at a time and wraps each element in
 * a CommandLineArgument with the default key prefix. MoveNext and MovePrevious return the parser
 * itself, and its implicit bool conversion yields WasLastMoveSuccess, so a move can be tested
 * directly in a condition.
 */
using System.Diagnostics.Contracts;

namespace NetPerf
{
    // an iterator to walk the command-line arguments
    sealed class CommandLineParser
    {
        private readonly string[] _args;
        private int _index;

        public CommandLineArgument Current { get; private set;}
        public bool HasAnyArguments { get { return _args != null && _args.Length > 0; } }
        public bool WasLastMoveSuccess { get; private set; }

        public CommandLineParser(string[] arguments)
        {
            _args = arguments;
            // Starts before the first element, so the first MoveNext lands on index 0.
            _index = -1;
        }

        public CommandLineParser MoveNext()
        {
            if (HasAnyArguments && _index < (_args.Length - 1))
            {
                Current = new CommandLineArgument(_args[++_index], CommandLineArgument.DefaultKeyPrefix);
                WasLastMoveSuccess = true;
            }
            else
            {
                WasLastMoveSuccess = false;
            }
            return this;
        }

        public CommandLineParser MovePrevious()
        {
            // Requires _index > 0, so moving back from the first element fails and leaves Current
            // unchanged.
            if (HasAnyArguments && _index > 0)
            {
                Current = new CommandLineArgument(_args[--_index], CommandLineArgument.DefaultKeyPrefix);
                WasLastMoveSuccess = true;
            }
            else
            {
                WasLastMoveSuccess = false;
            }
            return this;
        }

        public void Reset()
        {
            Current = null;
            _index = -1;
        }

        public static implicit operator bool(CommandLineParser parser)
        {
            return parser.WasLastMoveSuccess;
        }
    }
}
