/// <summary>
/// Delegate to call when messages are logged
/// </summary>
public delegate void logObserver(LogMessage message);
