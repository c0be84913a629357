/// <summary>
/// Signature for handlers that receive the sender and a SyncEventArgs.
/// </summary>
public delegate void SyncEventHandler(object sender, SyncEventArgs e);
