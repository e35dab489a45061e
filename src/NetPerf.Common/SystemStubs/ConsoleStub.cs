/*
 * Routes each console property, event and method through one switch: when the private static
 * _interfaceStub holds an IConsoleStub, the member forwards to it, and otherwise the same call
 * goes to System.Console with the same arguments. The field is read afresh on every call and
 * nothing is cached, so the target used is whichever one the field holds at that moment. Return
 * values and exceptions come back unchanged from whichever target ran, since no member catches or
 * converts anything. Declaring the class in the System namespace lets code that already has a
 * System using call ConsoleStub.WriteLine where it would call Console.WriteLine.
 */
using System.IO;
using System.Text;
using NetPerf.Common.SystemStubs;
namespace System
{
    // stub class to wrap Console
    public static class ConsoleStub
    {
        /// <summary>
        /// Alternate target tested by every member below; a static reference field starts null, so
        /// until an IConsoleStub is stored here every call reaches the real console. It is read
        /// without any locking, and a call that has passed its null test keeps the target it picked
        /// even if the field changes straight afterwards.
        /// </summary>
        static IConsoleStub _interfaceStub;

        /// <summary>
        /// Getter and setter each test the field on their own, so a colour set while a target
        /// object is in place is not carried over to System.Console once the field goes back to
        /// null, and reading then returns the console's own colour.
        /// </summary>
        public static ConsoleColor BackgroundColor
        {
            get { return _interfaceStub != null ? _interfaceStub.BackgroundColor : Console.BackgroundColor; }
            set { if(_interfaceStub != null) _interfaceStub.BackgroundColor = value; else Console.BackgroundColor = value; }
        }

        /// <summary>
        /// System.Console throws when the buffer would be smaller than the visible window or larger
        /// than the platform allows, and that exception leaves this setter unchanged.
        /// </summary>
        public static int BufferHeight
        {
            get { return _interfaceStub != null ? _interfaceStub.BufferHeight : Console.BufferHeight; }
            set { if(_interfaceStub != null) _interfaceStub.BufferHeight = value; else Console.BufferHeight = value; }
        }

        public static int BufferWidth
        {
            get { return _interfaceStub != null ? _interfaceStub.BufferWidth : Console.BufferWidth; }
            set { if(_interfaceStub != null) _interfaceStub.BufferWidth = value; else Console.BufferWidth = value; }
        }

        /// <summary>
        /// Read-only here as on System.Console, so lock-key state can be read through this class
        /// but never changed.
        /// </summary>
        public static bool CapsLock
        {
            get { return _interfaceStub != null ? _interfaceStub.CapsLock : Console.CapsLock; }
        }

        /// <summary>
        /// Zero-based column; System.Console throws when the value falls outside the buffer, e.g.
        /// 80 on a buffer 80 columns wide, where the last valid column is 79.
        /// </summary>
        public static int CursorLeft
        {
            get { return _interfaceStub != null ? _interfaceStub.CursorLeft : Console.CursorLeft; }
            set { if(_interfaceStub != null) _interfaceStub.CursorLeft = value; else Console.CursorLeft = value; }
        }

        public static int CursorSize
        {
            get { return _interfaceStub != null ? _interfaceStub.CursorSize : Console.CursorSize; }
            set { if(_interfaceStub != null) _interfaceStub.CursorSize = value; else Console.CursorSize = value; }
        }

        public static int CursorTop
        {
            get { return _interfaceStub != null ? _interfaceStub.CursorTop : Console.CursorTop; }
            set { if(_interfaceStub != null) _interfaceStub.CursorTop = value; else Console.CursorTop = value; }
        }

        public static bool CursorVisible
        {
            get { return _interfaceStub != null ? _interfaceStub.CursorVisible : Console.CursorVisible; }
            set { if(_interfaceStub != null) _interfaceStub.CursorVisible = value; else Console.CursorVisible = value; }
        }

        /// <summary>
        /// Returns the writer the selected target holds now; a TextWriter fetched earlier stays
        /// bound to the target it came from, so keeping it across a change of the field keeps
        /// writing to the old destination.
        /// </summary>
        public static TextWriter Error
        {
            get { return _interfaceStub != null ? _interfaceStub.Error : Console.Error; }
        }

        public static ConsoleColor ForegroundColor
        {
            get { return _interfaceStub != null ? _interfaceStub.ForegroundColor : Console.ForegroundColor; }
            set { if(_interfaceStub != null) _interfaceStub.ForegroundColor = value; else Console.ForegroundColor = value; }
        }

        public static TextReader In
        {
            get { return _interfaceStub != null ? _interfaceStub.In : Console.In; }
        }

        public static Encoding InputEncoding
        {
            get { return _interfaceStub != null ? _interfaceStub.InputEncoding : Console.InputEncoding; }
            set { if(_interfaceStub != null) _interfaceStub.InputEncoding = value; else Console.InputEncoding = value; }
        }

        /// <summary>
        /// Checks for a pending key without blocking, so it can guard a ReadKey call that would
        /// otherwise wait for input.
        /// </summary>
        public static bool KeyAvailable
        {
            get { return _interfaceStub != null ? _interfaceStub.KeyAvailable : Console.KeyAvailable; }
        }

        public static int LargestWindowHeight
        {
            get { return _interfaceStub != null ? _interfaceStub.LargestWindowHeight : Console.LargestWindowHeight; }
        }

        public static int LargestWindowWidth
        {
            get { return _interfaceStub != null ? _interfaceStub.LargestWindowWidth : Console.LargestWindowWidth; }
        }

        public static bool NumberLock
        {
            get { return _interfaceStub != null ? _interfaceStub.NumberLock : Console.NumberLock; }
        }

        public static TextWriter Out
        {
            get { return _interfaceStub != null ? _interfaceStub.Out : Console.Out; }
        }

        public static Encoding OutputEncoding
        {
            get { return _interfaceStub != null ? _interfaceStub.OutputEncoding : Console.OutputEncoding; }
            set { if(_interfaceStub != null) _interfaceStub.OutputEncoding = value; else Console.OutputEncoding = value; }
        }

        public static string Title
        {
            get { return _interfaceStub != null ? _interfaceStub.Title : Console.Title; }
            set { if(_interfaceStub != null) _interfaceStub.Title = value; else Console.Title = value; }
        }

        /// <summary>
        /// When true on System.Console, Ctrl+C arrives as ordinary key input and CancelKeyPress is
        /// not raised.
        /// </summary>
        public static bool TreatControlCAsInput
        {
            get { return _interfaceStub != null ? _interfaceStub.TreatControlCAsInput : Console.TreatControlCAsInput; }
            set { if(_interfaceStub != null) _interfaceStub.TreatControlCAsInput = value; else Console.TreatControlCAsInput = value; }
        }

        /// <summary>
        /// The window size and position setters here pass straight through; System.Console throws
        /// when the window would not fit inside the buffer or beyond LargestWindowHeight and
        /// LargestWindowWidth.
        /// </summary>
        public static int WindowHeight
        {
            get { return _interfaceStub != null ? _interfaceStub.WindowHeight : Console.WindowHeight; }
            set { if(_interfaceStub != null) _interfaceStub.WindowHeight = value; else Console.WindowHeight = value; }
        }

        public static int WindowLeft
        {
            get { return _interfaceStub != null ? _interfaceStub.WindowLeft : Console.WindowLeft; }
            set { if(_interfaceStub != null) _interfaceStub.WindowLeft = value; else Console.WindowLeft = value; }
        }

        public static int WindowTop
        {
            get { return _interfaceStub != null ? _interfaceStub.WindowTop : Console.WindowTop; }
            set { if(_interfaceStub != null) _interfaceStub.WindowTop = value; else Console.WindowTop = value; }
        }

        public static int WindowWidth
        {
            get { return _interfaceStub != null ? _interfaceStub.WindowWidth : Console.WindowWidth; }
            set { if(_interfaceStub != null) _interfaceStub.WindowWidth = value; else Console.WindowWidth = value; }
        }

        /// <summary>
        /// A handler attaches to whichever target is selected when add runs, so a handler added
        /// while the field is set must be removed while the same object is still set; removing it
        /// after the field changes detaches from the other target and leaves the first registration
        /// in place.
        /// </summary>
        public static event ConsoleCancelEventHandler CancelKeyPress
        {
            add { if(_interfaceStub != null) _interfaceStub.CancelKeyPress += value; else Console.CancelKeyPress += value; }
            remove { if(_interfaceStub != null) _interfaceStub.CancelKeyPress -= value; else Console.CancelKeyPress -= value; }
        }

        public static void Beep()
        {
            if(_interfaceStub != null) _interfaceStub.Beep(); else Console.Beep();
        }

        /// <summary>
        /// On System.Console frequency is in hertz and duration in milliseconds, and values outside
        /// its accepted range make it throw.
        /// </summary>
        public static void Beep(int frequency, int duration)
        {
            if(_interfaceStub != null) _interfaceStub.Beep(frequency, duration); else Console.Beep(frequency, duration);
        }

        public static void Clear()
        {
            if(_interfaceStub != null) _interfaceStub.Clear(); else Console.Clear();
        }

        /// <summary>
        /// Copies a rectangle of the buffer so its top-left corner lands at targetLeft, targetTop;
        /// the nine-argument overload below also names the character and colours left behind in the
        /// source area.
        /// </summary>
        public static void MoveBufferArea(int sourceLeft, int sourceTop, int sourceWidth, int sourceHeight, int targetLeft, int targetTop)
        {
            if(_interfaceStub != null) _interfaceStub.MoveBufferArea(sourceLeft, sourceTop, sourceWidth, sourceHeight, targetLeft, targetTop); else Console.MoveBufferArea(sourceLeft, sourceTop, sourceWidth, sourceHeight, targetLeft, targetTop);
        }

        public static void MoveBufferArea(int sourceLeft, int sourceTop, int sourceWidth, int sourceHeight, int targetLeft, int targetTop, char sourceChar, ConsoleColor sourceForeColor, ConsoleColor sourceBackColor)
        {
            if(_interfaceStub != null) _interfaceStub.MoveBufferArea(sourceLeft, sourceTop, sourceWidth, sourceHeight, targetLeft, targetTop, sourceChar, sourceForeColor, sourceBackColor); else Console.MoveBufferArea(sourceLeft, sourceTop, sourceWidth, sourceHeight, targetLeft, targetTop, sourceChar, sourceForeColor, sourceBackColor);
        }

        /// <summary>
        /// Returns a raw byte stream instead of a TextWriter, so on System.Console bytes written
        /// through it bypass any writer installed with SetError; the caller owns the stream and
        /// should dispose it.
        /// </summary>
        public static Stream OpenStandardError()
        {
            return _interfaceStub != null ? _interfaceStub.OpenStandardError() : Console.OpenStandardError();
        }

        /// <summary>
        /// bufferSize is passed through untouched, so any range check is left to the target that
        /// runs.
        /// </summary>
        public static Stream OpenStandardError(int bufferSize)
        {
            return _interfaceStub != null ? _interfaceStub.OpenStandardError(bufferSize) : Console.OpenStandardError(bufferSize);
        }

        public static Stream OpenStandardInput()
        {
            return _interfaceStub != null ? _interfaceStub.OpenStandardInput() : Console.OpenStandardInput();
        }

        public static Stream OpenStandardInput(int bufferSize)
        {
            return _interfaceStub != null ? _interfaceStub.OpenStandardInput(bufferSize) : Console.OpenStandardInput(bufferSize);
        }

        public static Stream OpenStandardOutput()
        {
            return _interfaceStub != null ? _interfaceStub.OpenStandardOutput() : Console.OpenStandardOutput();
        }

        public static Stream OpenStandardOutput(int bufferSize)
        {
            return _interfaceStub != null ? _interfaceStub.OpenStandardOutput(bufferSize) : Console.OpenStandardOutput(bufferSize);
        }

        /// <summary>
        /// Returns the next character as an int, with -1 on System.Console once input is exhausted;
        /// keyboard input is delivered only after the user presses Enter.
        /// </summary>
        public static int Read()
        {
            return _interfaceStub != null ? _interfaceStub.Read() : Console.Read();
        }

        public static ConsoleKeyInfo ReadKey()
        {
            return _interfaceStub != null ? _interfaceStub.ReadKey() : Console.ReadKey();
        }

        /// <summary>
        /// Passing true keeps the pressed key from being echoed to the output.
        /// </summary>
        public static ConsoleKeyInfo ReadKey(bool intercept)
        {
            return _interfaceStub != null ? _interfaceStub.ReadKey(intercept) : Console.ReadKey(intercept);
        }

        /// <summary>
        /// On System.Console this yields null once input has ended, for example after redirected
        /// input runs out, so callers must test for null before using the line.
        /// </summary>
        public static string ReadLine()
        {
            return _interfaceStub != null ? _interfaceStub.ReadLine() : Console.ReadLine();
        }

        public static void ResetColor()
        {
            if(_interfaceStub != null) _interfaceStub.ResetColor(); else Console.ResetColor();
        }

        public static void SetBufferSize(int width, int height)
        {
            if(_interfaceStub != null) _interfaceStub.SetBufferSize(width, height); else Console.SetBufferSize(width, height);
        }

        /// <summary>
        /// Zero-based column and row; System.Console throws if either lies outside the buffer, e.g.
        /// top 300 when BufferHeight is 300.
        /// </summary>
        public static void SetCursorPosition(int left, int top)
        {
            if(_interfaceStub != null) _interfaceStub.SetCursorPosition(left, top); else Console.SetCursorPosition(left, top);
        }

        /// <summary>
        /// Redirects only the selected target: a writer set while the field is non-null leaves
        /// System.Console.Error as it was, and that old writer is used again once the field returns
        /// to null.
        /// </summary>
        public static void SetError(TextWriter newError)
        {
            if(_interfaceStub != null) _interfaceStub.SetError(newError); else Console.SetError(newError);
        }

        public static void SetIn(TextReader newIn)
        {
            if(_interfaceStub != null) _interfaceStub.SetIn(newIn); else Console.SetIn(newIn);
        }

        public static void SetOut(TextWriter newOut)
        {
            if(_interfaceStub != null) _interfaceStub.SetOut(newOut); else Console.SetOut(newOut);
        }

        public static void SetWindowPosition(int left, int top)
        {
            if(_interfaceStub != null) _interfaceStub.SetWindowPosition(left, top); else Console.SetWindowPosition(left, top);
        }

        public static void SetWindowSize(int width, int height)
        {
            if(_interfaceStub != null) _interfaceStub.SetWindowSize(width, height); else Console.SetWindowSize(width, height);
        }

        /// <summary>
        /// Every Write and WriteLine overload keeps the parameter types of its System.Console
        /// counterpart, so the compiler binds a given argument exactly as it would for Console,
        /// e.g. an int goes to Write(int) and not Write(object).
        /// </summary>
        public static void Write(bool value)
        {
            if(_interfaceStub != null) _interfaceStub.Write(value); else Console.Write(value);
        }

        public static void Write(char value)
        {
            if(_interfaceStub != null) _interfaceStub.Write(value); else Console.Write(value);
        }

        public static void Write(char[] buffer)
        {
            if(_interfaceStub != null) _interfaceStub.Write(buffer); else Console.Write(buffer);
        }

        public static void Write(decimal value)
        {
            if(_interfaceStub != null) _interfaceStub.Write(value); else Console.Write(value);
        }

        public static void Write(double value)
        {
            if(_interfaceStub != null) _interfaceStub.Write(value); else Console.Write(value);
        }

        public static void Write(float value)
        {
            if(_interfaceStub != null) _interfaceStub.Write(value); else Console.Write(value);
        }

        public static void Write(int value)
        {
            if(_interfaceStub != null) _interfaceStub.Write(value); else Console.Write(value);
        }

        public static void Write(long value)
        {
            if(_interfaceStub != null) _interfaceStub.Write(value); else Console.Write(value);
        }

        public static void Write(object value)
        {
            if(_interfaceStub != null) _interfaceStub.Write(value); else Console.Write(value);
        }

        /// <summary>
        /// A single string is written as is and never parsed as a format, so Write("{0}") prints
        /// {0} literally, because this overload beats the params one for a lone string.
        /// </summary>
        public static void Write(string value)
        {
            if(_interfaceStub != null) _interfaceStub.Write(value); else Console.Write(value);
        }

        /// <summary>
        /// Marked non-CLS-compliant because uint is not a CLS type, matching the System.Console
        /// overload it forwards to.
        /// </summary>
        [CLSCompliant(false)]
        public static void Write(uint value)
        {
            if(_interfaceStub != null) _interfaceStub.Write(value); else Console.Write(value);
        }

        [CLSCompliant(false)]
        public static void Write(ulong value)
        {
            if(_interfaceStub != null) _interfaceStub.Write(value); else Console.Write(value);
        }

        /// <summary>
        /// Composite formatting on System.Console, e.g. Write("{0} ms", 12) prints 12 ms; a
        /// placeholder index with no matching argument makes it throw FormatException.
        /// </summary>
        public static void Write(string format, object arg0)
        {
            if(_interfaceStub != null) _interfaceStub.Write(format, arg0); else Console.Write(format, arg0);
        }

        /// <summary>
        /// Receives any argument count as one array; passing an existing object[] binds here
        /// directly and spreads its elements over the placeholders instead of being treated as a
        /// single object.
        /// </summary>
        public static void Write(string format, params object[] arg)
        {
            if(_interfaceStub != null) _interfaceStub.Write(format, arg); else Console.Write(format, arg);
        }

        /// <summary>
        /// Writes count characters starting at index; System.Console throws when index + count runs
        /// past the array, e.g. index 3 and count 5 on an array of 6.
        /// </summary>
        public static void Write(char[] buffer, int index, int count)
        {
            if(_interfaceStub != null) _interfaceStub.Write(buffer, index, count); else Console.Write(buffer, index, count);
        }

        public static void Write(string format, object arg0, object arg1)
        {
            if(_interfaceStub != null) _interfaceStub.Write(format, arg0, arg1); else Console.Write(format, arg0, arg1);
        }

        public static void Write(string format, object arg0, object arg1, object arg2)
        {
            if(_interfaceStub != null) _interfaceStub.Write(format, arg0, arg1, arg2); else Console.Write(format, arg0, arg1, arg2);
        }

        [CLSCompliant(false)]
        public static void Write(string format, object arg0, object arg1, object arg2, object arg3)
        {
            if(_interfaceStub != null) _interfaceStub.Write(format, arg0, arg1, arg2, arg3); else Console.Write(format, arg0, arg1, arg2, arg3);
        }

        /// <summary>
        /// Writes just the line terminator held by the target's output writer.
        /// </summary>
        public static void WriteLine()
        {
            if(_interfaceStub != null) _interfaceStub.WriteLine(); else Console.WriteLine();
        }

        /// <summary>
        /// The WriteLine overloads mirror the Write ones above and differ only in appending the
        /// line terminator after the text.
        /// </summary>
        public static void WriteLine(bool value)
        {
            if(_interfaceStub != null) _interfaceStub.WriteLine(value); else Console.WriteLine(value);
        }

        public static void WriteLine(char value)
        {
            if(_interfaceStub != null) _interfaceStub.WriteLine(value); else Console.WriteLine(value);
        }

        public static void WriteLine(char[] buffer)
        {
            if(_interfaceStub != null) _interfaceStub.WriteLine(buffer); else Console.WriteLine(buffer);
        }

        public static void WriteLine(decimal value)
        {
            if(_interfaceStub != null) _interfaceStub.WriteLine(value); else Console.WriteLine(value);
        }

        public static void WriteLine(double value)
        {
            if(_interfaceStub != null) _interfaceStub.WriteLine(value); else Console.WriteLine(value);
        }

        public static void WriteLine(float value)
        {
            if(_interfaceStub != null) _interfaceStub.WriteLine(value); else Console.WriteLine(value);
        }

        public static void WriteLine(int value)
        {
            if(_interfaceStub != null) _interfaceStub.WriteLine(value); else Console.WriteLine(value);
        }

        public static void WriteLine(long value)
        {
            if(_interfaceStub != null) _interfaceStub.WriteLine(value); else Console.WriteLine(value);
        }

        public static void WriteLine(object value)
        {
            if(_interfaceStub != null) _interfaceStub.WriteLine(value); else Console.WriteLine(value);
        }

        /// <summary>
        /// On System.Console a null value writes only the line terminator.
        /// </summary>
        public static void WriteLine(string value)
        {
            if(_interfaceStub != null) _interfaceStub.WriteLine(value); else Console.WriteLine(value);
        }

        [CLSCompliant(false)]
        public static void WriteLine(uint value)
        {
            if(_interfaceStub != null) _interfaceStub.WriteLine(value); else Console.WriteLine(value);
        }

        [CLSCompliant(false)]
        public static void WriteLine(ulong value)
        {
            if(_interfaceStub != null) _interfaceStub.WriteLine(value); else Console.WriteLine(value);
        }

        public static void WriteLine(string format, object arg0)
        {
            if(_interfaceStub != null) _interfaceStub.WriteLine(format, arg0); else Console.WriteLine(format, arg0);
        }

        public static void WriteLine(string format, params object[] arg)
        {
            if(_interfaceStub != null) _interfaceStub.WriteLine(format, arg); else Console.WriteLine(format, arg);
        }

        /// <summary>
        /// Same bounds as Write(char[], int, int), with index + count not past the array end, and
        /// the terminator follows the selected slice.
        /// </summary>
        public static void WriteLine(char[] buffer, int index, int count)
        {
            if(_interfaceStub != null) _interfaceStub.WriteLine(buffer, index, count); else Console.WriteLine(buffer, index, count);
        }

        public static void WriteLine(string format, object arg0, object arg1)
        {
            if(_interfaceStub != null) _interfaceStub.WriteLine(format, arg0, arg1); else Console.WriteLine(format, arg0, arg1);
        }

        public static void WriteLine(string format, object arg0, object arg1, object arg2)
        {
            if(_interfaceStub != null) _interfaceStub.WriteLine(format, arg0, arg1, arg2); else Console.WriteLine(format, arg0, arg1, arg2);
        }

        [CLSCompliant(false)]
        public static void WriteLine(string format, object arg0, object arg1, object arg2, object arg3)
        {
            if(_interfaceStub != null) _interfaceStub.WriteLine(format, arg0, arg1, arg2, arg3); else Console.WriteLine(format, arg0, arg1, arg2, arg3);
        }
    
    }
}
