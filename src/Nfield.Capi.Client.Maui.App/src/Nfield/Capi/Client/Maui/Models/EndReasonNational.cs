namespace Nfield.Capi.Client.Commands;

/// <summary>
/// End reasons beyond the system response codes that decide what follows an interview. Nothing in
/// this program ends an interview as locked by a manager (neither the engine nor the server hand
/// such a code), so the value is one no interview ends with.
/// </summary>
public static class EndReasonNational
{
    public const int LockedByManager = -1;
}
