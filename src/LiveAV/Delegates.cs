namespace LiveAV
{
    /// <summary>
    /// Takes the scan summary away from the window that shows it.
    /// </summary>
    public delegate void CloseSummary();

    /// <summary>
    /// Hands the infected and cleaned counts of a scan back to the scanner.
    /// </summary>
    public delegate void SetInfectionCounts(int infected, int cleaned);
}
