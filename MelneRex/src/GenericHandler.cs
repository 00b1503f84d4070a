namespace MelneRex
{
    /// <summary>
    ///  A delegate which takes two arguments: the generic type {the type associated with the
    ///  consumer of this delegate} and a generic argument {the type associated with the
    ///  argument}.
    /// </summary>
    /// <typeparam name="TSender">The type associated with the consumer of this delegate.</typeparam>
    /// <typeparam name="TArgs">The type of the argument being passed to the delegate.</typeparam>
    /// <param name="sender">The object calling this delegate.</param>
    /// <param name="args">The argument being passed</param>
    public delegate void GenericHandler<TSender, TArgs>(TSender sender, TArgs args);
}
