/// <summary>
/// Signature for handlers that receive the sender and a SyncStatusEventArgs.
/// </summary>
public delegate void SyncStatusHandler(object sender, SyncStatusEventArgs e);
