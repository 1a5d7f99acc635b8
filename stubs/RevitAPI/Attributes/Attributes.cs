// Stand-in for Revit's API (RevitAPI.dll): the attributes an external command or application
// carries (Autodesk.Revit.Attributes).
using System;

namespace Autodesk.Revit.Attributes
{
    /// <summary>How Revit handles transactions around an external command.</summary>
    public enum TransactionMode
    {
        Automatic = 0,
        Manual = 1
    }

    /// <summary>Transaction mode of an external command.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
            Mode = mode;
        }

        public TransactionMode Mode { get; private set; }
    }
}
