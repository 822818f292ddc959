namespace ExtractGARLALIO.Helpers
{
    /// <summary>
    /// How a flatten run ended: every page done, stopped by a pause request, or stopped by a
    /// cancel request.
    /// </summary>
    internal enum FlattenResult
    {
        Completed,
        Paused,
        Cancelled
    }
}
