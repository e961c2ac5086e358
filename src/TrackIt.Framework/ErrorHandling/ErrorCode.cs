namespace TrackIt.Framework.ErrorHandling
{
    /// <summary>
    /// Error codes shared by all TrackIt components.
    /// </summary>
    public enum ErrorCode
    {
        InvalidArgument = 1,
        InvalidArgumentType = 2,
        EmptyStringParameter = 3,
        ComponentInitializationError = 4
    }
}
