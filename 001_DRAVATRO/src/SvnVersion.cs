using System.Reflection;

/// <summary>
/// Build version shown in the operator menu: the game assembly's informational version (the
/// version, plus the source revision when the build records it).
/// </summary>
public static class SvnVersion
{
    public static readonly string Version = GetVersion();

    private static string GetVersion()
    {
        AssemblyInformationalVersionAttribute l_Attribute = typeof(SvnVersion).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();
        if (l_Attribute != null && !string.IsNullOrEmpty(l_Attribute.InformationalVersion))
        {
            return l_Attribute.InformationalVersion;
        }

        return typeof(SvnVersion).Assembly.GetName().Version.ToString();
    }
}
