namespace ExtractGARLALIO.Helpers
{
    /// <summary>
    /// How a compress run ended: every page done, stopped by a pause request, or stopped by a
    /// cancel request (or Ghostscript missing).
    /// </summary>
    internal enum CompressResult
    {
        Completed,
        Paused,
        Cancelled
    }
}
