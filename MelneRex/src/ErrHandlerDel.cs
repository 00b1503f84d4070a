using System;

namespace MelneRex
{
    /// <summary>This delegate defines the top level, common
    /// error handling delegate pattern used in our projects.</summary>
    public delegate void ErrHandlerDel(Exception ex, string data);
}
