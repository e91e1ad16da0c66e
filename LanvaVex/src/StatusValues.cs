namespace LanvaVex
{
    /// <summary>
    /// RUNNING only updates the status line. OK and ERROR set the row icon.
    /// </summary>
    public enum StatusValues
    {
        NONE,
        RUNNING,
        OK,
        ERROR
    }
}
