// Stand-in for Revit's API (RevitAPI.dll): the attributes an external command or application
// carries (Autodesk.Revit.Attributes).
using System;

namespace Autodesk.Revit.Attributes
{
    /// <summary>How Revit handles transactions around an external command.</summary>
    public enum TransactionMode
    {
        Automatic = 0,
        Manual = 1,
        ReadOnly = 2
    }

    /// <summary>When Revit regenerates the model for an external command.</summary>
    public enum RegenerationOption
    {
        Automatic = 0,
        Manual = 1
    }

    /// <summary>What Revit writes to the journal for an external command.</summary>
    public enum JournalingMode
    {
        UsingCommandData = 0,
        NoCommandData = 1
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

    /// <summary>Regeneration option of an external command or application.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option)
        {
            Option = option;
        }

        public RegenerationOption Option { get; private set; }
    }

    /// <summary>Journaling mode of an external command.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class JournalingAttribute : Attribute
    {
        public JournalingAttribute(JournalingMode mode)
        {
            Mode = mode;
        }

        public JournalingMode Mode { get; private set; }
    }
}
