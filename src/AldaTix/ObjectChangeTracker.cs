namespace AldaTix
{
    using System;

    #region ChangeTracker Pattern

    /// <summary>
    /// Values are separate bits, so states can be combined and tested with bit masks.
    /// </summary>
    [Flags]
    public enum ObjectState
    {
        Unchanged = 1,
        Added = 2,
        Modified = 4,
        Deleted = 8
    }

    public interface IObjectWithChangeTracker
    {
        ObjectChangeTracker ChangeTracker { get; }
    }

    #endregion


    #region Complex Types

    public interface INotifyComplexPropertyChanging
    {
        event EventHandler ComplexPropertyChanging;
    }

    #endregion
}
