/*
 * Mirrors the static members of System.Console as instance members with the same signatures, so
 * code written against this interface can drive either the real console, through a forwarding
 * wrapper, or a test double that records and scripts input and output.
 */
using System;
using System.IO;
using System.Text;

namespace NetPerf.Common.SystemStubs
{
    /// <summary>
    /// The members of <see cref="System.Console"/> that the stub class hands on to, so that a test can replace them.
    /// </summary>
    [MockForClass(typeof(System.Console))]
    public interface IConsoleStub
    {
        ConsoleColor BackgroundColor { get; set; }
        int BufferHeight { get; set; }
        int BufferWidth { get; set; }
        bool CapsLock { get; }
        int CursorLeft { get; set; }
        int CursorSize { get; set; }
        int CursorTop { get; set; }
        bool CursorVisible { get; set; }
        TextWriter Error { get; }
        ConsoleColor ForegroundColor { get; set; }
        TextReader In { get; }
        Encoding InputEncoding { get; set; }
        bool KeyAvailable { get; }
        int LargestWindowHeight { get; }
        int LargestWindowWidth { get; }
        bool NumberLock { get; }
        TextWriter Out { get; }
        Encoding OutputEncoding { get; set; }
        string Title { get; set; }
        bool TreatControlCAsInput { get; set; }
        int WindowHeight { get; set; }
        int WindowLeft { get; set; }
        int WindowTop { get; set; }
        int WindowWidth { get; set; }
        /// <summary>
        /// On the real console, a handler can set the event args' Cancel to true to keep the
        /// process alive after Ctrl+C. The event isn't raised while TreatControlCAsInput is true.
        /// </summary>
        event ConsoleCancelEventHandler CancelKeyPress;
        void Beep();
        /// <summary>
        /// Console.Beep throws ArgumentOutOfRangeException for a frequency outside 37 to 32767
        /// hertz or for a duration of zero or less.
        /// </summary>
        void Beep(int frequency, int duration);
        void Clear();
        /// <summary>
        /// Copies a rectangle of the screen buffer. The six-argument form blanks the vacated source
        /// area, and the longer form fills it with sourceChar in the given colours.
        /// </summary>
        void MoveBufferArea(int sourceLeft, int sourceTop, int sourceWidth, int sourceHeight, int targetLeft, int targetTop);
        void MoveBufferArea(int sourceLeft, int sourceTop, int sourceWidth, int sourceHeight, int targetLeft, int targetTop, char sourceChar, ConsoleColor sourceForeColor, ConsoleColor sourceBackColor);
        Stream OpenStandardError();
        Stream OpenStandardError(int bufferSize);
        Stream OpenStandardInput();
        Stream OpenStandardInput(int bufferSize);
        Stream OpenStandardOutput();
        Stream OpenStandardOutput(int bufferSize);
        /// <summary>
        /// Read returns the next character as an int, or -1 when no more input is available, so
        /// callers must check for -1 before casting to char.
        /// </summary>
        int Read();
        ConsoleKeyInfo ReadKey();
        /// <summary>
        /// Passing true keeps the pressed key from being echoed to the screen.
        /// </summary>
        ConsoleKeyInfo ReadKey(bool intercept);
        /// <summary>
        /// ReadLine returns null once the input has ended, which a double should mimic for
        /// end-of-input tests.
        /// </summary>
        string ReadLine();
        void ResetColor();
        /// <summary>
        /// The real console refuses a buffer smaller than the current window, so the window may
        /// need shrinking first.
        /// </summary>
        void SetBufferSize(int width, int height);
        void SetCursorPosition(int left, int top);
        /// <summary>
        /// Error, In and Out reflect whatever was last passed to SetError, SetIn and SetOut, so a
        /// double should keep each pair consistent.
        /// </summary>
        void SetError(TextWriter newError);
        void SetIn(TextReader newIn);
        void SetOut(TextWriter newOut);
        void SetWindowPosition(int left, int top);
        void SetWindowSize(int width, int height);
        void Write(bool value);
        void Write(char value);
        void Write(char[] buffer);
        void Write(decimal value);
        void Write(double value);
        void Write(float value);
        void Write(int value);
        void Write(long value);
        void Write(object value);
        void Write(string value);
        void Write(uint value);
        void Write(ulong value);
        void Write(string format, object arg0);
        /// <summary>
        /// The format overloads follow String.Format: a placeholder index beyond the arguments
        /// given throws FormatException.
        /// </summary>
        void Write(string format, params object[] arg);
        /// <summary>
        /// Writes count characters of buffer, starting at index.
        /// </summary>
        void Write(char[] buffer, int index, int count);
        void Write(string format, object arg0, object arg1);
        void Write(string format, object arg0, object arg1, object arg2);
        void Write(string format, object arg0, object arg1, object arg2, object arg3);
        /// <summary>
        /// Writes only the line terminator.
        /// </summary>
        void WriteLine();
        void WriteLine(bool value);
        void WriteLine(char value);
        void WriteLine(char[] buffer);
        void WriteLine(decimal value);
        void WriteLine(double value);
        void WriteLine(float value);
        void WriteLine(int value);
        void WriteLine(long value);
        void WriteLine(object value);
        void WriteLine(string value);
        void WriteLine(uint value);
        void WriteLine(ulong value);
        void WriteLine(string format, object arg0);
        void WriteLine(string format, params object[] arg);
        void WriteLine(char[] buffer, int index, int count);
        void WriteLine(string format, object arg0, object arg1);
        void WriteLine(string format, object arg0, object arg1, object arg2);
        void WriteLine(string format, object arg0, object arg1, object arg2, object arg3);
    }
}
