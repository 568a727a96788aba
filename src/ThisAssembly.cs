[System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.9.50.28654")]
[global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    /// <summary>
    /// The build configuration. e.g. Debug or Release
    /// </summary>
    internal const string AssemblyConfiguration = "Release";
    /// <summary>
    /// The assembly file version.
    /// </summary>
    internal const string AssemblyFileVersion = "8.9.15.19662";
    /// <summary>
    /// The assembly informational version.
    /// </summary>
    internal const string AssemblyInformationalVersion = "8.9.15+4cce9769fd";
    /// <summary>
    /// The assembly name.
    /// </summary>
    internal const string AssemblyName = "Brarovo.Front.Api.EfstaFr";
    /// <summary>
    /// The assembly title.
    /// </summary>
    internal const string AssemblyTitle = "Brarovo.Front.Api.EfstaFr";
    /// <summary>
    /// The assembly version.
    /// </summary>
    internal const string AssemblyVersion = "8.9.0.0";
    /// <summary>
    /// The Git commit hash of HEAD when this project was built.
    /// </summary>
    internal const string GitCommitId = "4cce9769fd88a60b31b382c5918ce22b673dcf80";
    /// <summary>
    /// The UTC date of the Git commit which HEAD referenced when this project was built.
    /// </summary>
    internal static readonly global::System.DateTime GitCommitAuthorDate = new global::System.DateTime(639138368880000000L, global::System.DateTimeKind.Utc);
    /// <summary>
    /// The UTC date of the Git commit when this project was built.
    /// </summary>
    internal static readonly global::System.DateTime GitCommitDate = new global::System.DateTime(639138368880000000L, global::System.DateTimeKind.Utc);
    /// <summary>
    /// The root namespace of the project.
    /// </summary>
    internal const string RootNamespace = "Brarovo.Front.Api.EfstaFr";
    /// <summary>
    /// Whether the version is a prerelease.
    /// </summary>
    internal const bool IsPrerelease = false;
    /// <summary>
    /// Whether the build is a public release.
    /// </summary>
    internal const bool IsPublicRelease = true;
}
