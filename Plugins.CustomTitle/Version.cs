namespace Plugins.CustomTitle;

public static class Version
{
    /// <summary>
    ///     Part of the document type, so documents recorded by another version of the rules are told apart.
    /// </summary>
    public const int PluginVersion = 1;
}
