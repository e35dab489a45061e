using System;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.Linq;

namespace NetPerf.Common {
  /// <summary>
  /// Simple class used to return an error code and message from various operations that otherwise have no return value.
  /// </summary>
  [DebuggerDisplay("{ErrorMessage}")]
  [Pure]
  public class ErrorTuple {
    /// <summary>Gets the error message to be displayed.</summary>
    public string ErrorMessage { get; private set; }

    /// <summary>
    /// Any message that is not null, empty or whitespace counts as an error, so success or failure
    /// is told by the message alone.
    /// </summary>
    public bool HasError {
      get {return !this.ErrorMessage.IsNullOrWhitespace(); }
    }
    public bool WasSuccess {
      get { return !this.HasError; }
    }

    /// <summary>
    /// Puts this class on par with Int32.TryParse et al.
    /// <code>
    /// if(someResult) {
    ///   // rocking
    /// }
    /// </code>
    /// </summary>
    public static implicit operator bool(ErrorTuple tuple) {
      // Lets a result stand in an if condition, where true means success.
      Contract.Requires(tuple != null);
      return tuple.WasSuccess;
    }

    /// <summary>Initializes a new instance of the <see cref="ErrorTuple"/> class.</summary>
    public ErrorTuple() {
      // An empty message is what marks this instance as a success.
      this.ErrorMessage = String.Empty;

      Contract.Ensures(this.ErrorMessage == String.Empty);
      Contract.Ensures(this.WasSuccess);
      Contract.Ensures(!this.HasError);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ErrorTuple"/> class.
    /// </summary>
    public ErrorTuple(string errorMessageFormat, params object[] formatArgs) {
      Contract.Requires(!errorMessageFormat.IsNullOrWhitespace());

      // With no format arguments the text is kept verbatim, so braces are not read as format
      // items: "bad {x}" stays "bad {x}". With arguments, String.Format applies and a malformed
      // format throws FormatException.
      this.ErrorMessage = ((formatArgs == null) || (formatArgs.Length < 1)) ? errorMessageFormat : String.Format(errorMessageFormat, formatArgs);

      Contract.Ensures(!this.ErrorMessage.IsNullOrWhitespace());
      Contract.Ensures(!this.WasSuccess);
      Contract.Ensures(this.HasError);
    }

    /// <summary>
    /// Wraps a value as a success. The value itself may be null or default.
    /// </summary>
    public static ErrorTuple<TResult> Create<TResult>(TResult value) {
      var tuple = new ErrorTuple<TResult>(value);

      Contract.Ensures(Contract.Result<ErrorTuple<TResult>>() != null);
      Contract.Ensures(Contract.Result<ErrorTuple<TResult>>().WasSuccess);
      Contract.Ensures(!Contract.Result<ErrorTuple<TResult>>().HasError);
      return tuple;
    }
  }

  /// <summary>
  /// Simple class used to return data or an error message from various operations.
  /// </summary>
  [DebuggerDisplay("{ErrorMessage}")]
  [Pure]
  public class ErrorTuple<T> {
    /// <summary>The data returned from an operation.</summary>
    public T Data { get; private set; }
    /// <summary>Gets the error message to be displayed.</summary>
    public string ErrorMessage { get; private set; }

    public bool HasError {
      get { return !this.ErrorMessage.IsNullOrWhitespace(); }
    }
    public bool WasSuccess {
      get { return !this.HasError; }
    }

    /// <summary>
    /// Puts this class on par with Int32.TryParse et al.
    /// <code>
    /// if(someResult) {
    ///   // rocking
    /// }
    /// </code>
    /// </summary>
    public static implicit operator bool(ErrorTuple<T> tuple) {
      Contract.Requires(tuple != null);
      return tuple.WasSuccess;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ErrorTuple{T}"/> class.
    /// </summary>
    public ErrorTuple(string errorMessageFormat, params object[] formatArgs) {
      Contract.Requires(!errorMessageFormat.IsNullOrWhitespace());

      this.ErrorMessage = ((formatArgs == null) || (formatArgs.Length < 1)) ? errorMessageFormat : String.Format(errorMessageFormat, formatArgs);
      this.Data = default(T);

      Contract.Ensures(!this.ErrorMessage.IsNullOrWhitespace());
    }

    public ErrorTuple(T data) {
      this.ErrorMessage = String.Empty;
      this.Data = data;

      Contract.Ensures(this.ErrorMessage == String.Empty);
    }
  }
}
