/*
 * Holds the settings of one update run, filled from the update command's arguments and passed to
 * Updater.
 */
using System;

public sealed class RepositoryInfo
{
    public string Description;
    public string RootPath;
    public string ServerUrl;
    public bool IsLocal;
    public Version ProtocolVersion;
    public bool IsReadOnly;

    public RepositoryInfo()
    {
    }
}
