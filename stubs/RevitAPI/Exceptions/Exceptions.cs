// Stand-in for Revit's API (RevitAPI.dll): the Autodesk.Revit.Exceptions that the stand-in throws
// where Revit throws them.
namespace Autodesk.Revit.Exceptions
{
    /// <summary>Base of the exceptions thrown by the Revit API.</summary>
    public class ApplicationException : System.ApplicationException
    {
        public ApplicationException(string message) : base(message) { }
    }

    /// <summary>The object is in a state where the operation is not allowed.</summary>
    public class InvalidOperationException : ApplicationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }

    /// <summary>The document cannot be modified now.</summary>
    public class ModificationForbiddenException : InvalidOperationException
    {
        public ModificationForbiddenException(string message) : base(message) { }
    }

    /// <summary>A document was modified while no transaction was open on it.</summary>
    public class ModificationOutsideTransactionException : ModificationForbiddenException
    {
        public ModificationOutsideTransactionException() : base("Attempt to modify the model outside of transaction.") { }
    }

    /// <summary>An argument is not valid.</summary>
    public class ArgumentException : ApplicationException
    {
        public ArgumentException(string message) : base(message) { }
        public ArgumentException(string message, string paramName) : base(message) { ParamName = paramName; }
        public string ParamName { get; private set; }
    }

    /// <summary>The operation was cancelled (e.g. by a handler answering Abort).</summary>
    public class OperationCanceledException : ApplicationException
    {
        public OperationCanceledException(string message) : base(message) { }
    }

    /// <summary>A file is missing.</summary>
    public class FileNotFoundException : ApplicationException
    {
        public FileNotFoundException(string message) : base(message) { }
    }

    /// <summary>A file's content could not be understood.</summary>
    public class CorruptModelException : ApplicationException
    {
        public CorruptModelException(string message) : base(message) { }
    }
}
