/*
 * Runs caller code and turns the exceptions it expects into ErrorTuple results, writing each
 * caught exception's text to Trace. The file-operation helpers pass a fixed exception list. The
 * Wrap overloads take an optional cleanup action and a list of types. An empty list catches
 * everything, and exceptions outside the list are rethrown unchanged.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml;

namespace NetPerf.Common {
  /// <summary>
  /// Contains helper methods with regard to exception-handling.
  /// </summary>
  public static class ExceptionHelper {
    /// <summary>
    /// Creates a new XmlException for when we encounter an element we don't expect.
    /// </summary>
    /// <param name="parentName">The name of parent element.</param>
    /// <param name="elementName">The name of element that we don't have logic for.</param>
    public static XmlException NewUnrecognizedXmlElement(string parentName, string elementName) {
      Contract.Requires(!String.IsNullOrEmpty(parentName));
      Contract.Requires(!String.IsNullOrEmpty(elementName));

      // The result reads like "Unrecognized child element 'x' within element 'root".
      var result = new XmlException(
        String.Format("Unrecognized child element '{0}' within element '{1}", elementName, parentName)
      );
      Contract.Ensures(result != null);
      return result;
    }

    /// <summary>
    /// SystemException is the base of the other entries, so nearly any runtime exception matches
    /// this list, for example XmlException, FormatException or KeyNotFoundException. Exceptions
    /// outside SystemException are rethrown.
    /// </summary>
    static Type[] FileOperationExceptions = new[] {
      typeof(PathTooLongException),
      typeof(DirectoryNotFoundException),
      typeof(IOException),
      typeof(NotSupportedException),
      typeof(UnauthorizedAccessException),
      typeof(FileNotFoundException),
      typeof(SecurityException),
      typeof(PlatformNotSupportedException),
      typeof(DriveNotFoundException),
      typeof(SystemException)
    };

    public static ErrorTuple WrapFileOperation(Action executeLogic) {
      Contract.Requires(executeLogic != null, "executeLogic");
      var result = Wrap(executeLogic, caughtExceptions: FileOperationExceptions);
      Contract.Ensures(result != null);
      return result;
    }
    public static ErrorTuple<TResult> WrapFileOperation<TResult>(Func<TResult> executeLogic) {
      Contract.Requires(executeLogic != null, "executeLogic");
      var result = Wrap(executeLogic, caughtExceptions: FileOperationExceptions);
      Contract.Ensures(result != null);
      return result;
    }

    /// <summary>
    /// Passes null as the cleanup action, so only the type filter applies.
    /// </summary>
    public static ErrorTuple Wrap(Action executeLogic, params Type[] caughtExceptions) {
      Contract.Requires(executeLogic != null, "executeLogic");
      var result = Wrap(executeLogic, null, caughtExceptions);
      Contract.Ensures(result != null);
      return result;
    }
    /// <summary>
    /// On success this returns an ErrorTuple with an empty message. On a matching exception, the
    /// message is the exception's full ToString text, including its type and stack trace, so
    /// callers always see a non-blank message. The finally block runs the cleanup action after
    /// success, after a caught failure, and before a rethrow.
    /// </summary>
    public static ErrorTuple Wrap(Action executeLogic, Action finallyLogic = null, params Type[] caughtExceptions) {
      Contract.Requires(executeLogic != null, "executeLogic");

      try {
        executeLogic();
        return new ErrorTuple();
      }catch(Exception err) {
        bool wasExpectedException = caughtExceptions.IsEmpty() || caughtExceptions.Any(type => type.IsInstanceOfType(err));
        if(wasExpectedException) {
          string errMessage = err.ToString();
          Trace.WriteLine(errMessage);
          return new ErrorTuple(errMessage);
        } else {
          // A bare throw keeps the original stack trace for the caller.
          throw;
        }
      } finally {
        if(finallyLogic != null) {
          finallyLogic();
        }
      }
    }

    public static ErrorTuple<TResult> Wrap<TResult>(Func<TResult> executeLogic, params Type[] caughtExceptions) {
      Contract.Requires(executeLogic != null, "executeLogic");
      var result = Wrap(executeLogic, null, caughtExceptions);
      Contract.Ensures(result != null);
      return result;
    }
    /// <summary>
    /// Generic form of the Wrap above. On success Data holds the returned value; on a caught
    /// failure Data is default(TResult), so it is null for reference types.
    /// </summary>
    public static ErrorTuple<TResult> Wrap<TResult>(Func<TResult> executeLogic, Action finallyLogic = null, params Type[] caughtExceptions) {
      Contract.Requires(executeLogic != null, "executeLogic");

      try {
        TResult value = executeLogic();
        return ErrorTuple.Create<TResult>(value);
      }catch(Exception err) {
        bool wasExpectedException = caughtExceptions.IsEmpty() || caughtExceptions.Any(type => type.IsInstanceOfType(err));
        if(wasExpectedException) {
          string errMessage = err.ToString();
          Trace.WriteLine(errMessage);
          return new ErrorTuple<TResult>(errMessage);
        } else {
          throw;
        }
      } finally {
        if(finallyLogic != null) {
          finallyLogic();
        }
      }
    }
  }
}
