/// <summary>
/// Kinds of folder that AppPaths.GetFolder resolves; the tests expect null for RegisteredFolder.
/// </summary>
public enum FolderKind
{
    ApplicationFolder,
    SystemFolder,
    SharedFolder,
    VariableFolder,
    DataFolder,
    UserFolder,
    CacheFolder,
    UserSubFolder,
    BackupFolder,
    RegisteredFolder
}
