using System.Reflection;

[assembly: AssemblyVersion(MultichannelAsioRenderer.AssemblyInfo.AssemblyFileVersion)]
[assembly: AssemblyFileVersion(MultichannelAsioRenderer.AssemblyInfo.AssemblyFileVersion)]

namespace MultichannelAsioRenderer
{
    public static class AssemblyInfo
    {
        /// <summary>Stored with the settings; a different version clears them (AudioAdapter.CheckRegistry).</summary>
        public const string AssemblyFileVersion = "3.0.0.0";
    }
}
