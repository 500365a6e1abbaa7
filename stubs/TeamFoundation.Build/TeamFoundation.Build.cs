// Stand-in for Team Foundation Server Build's client, common, activities and workflow assemblies: the types that
// the build activity and the template call, and the build agent's side that the activity reads (its environment
// and the build's detail). The build log is standard output.
using System;
using System.Activities;
using System.Collections.Generic;

namespace Microsoft.TeamFoundation.Build.Client
{
    public enum HostEnvironmentOption
    {
        All
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BuildExtensionAttribute : Attribute
    {
        public BuildExtensionAttribute(HostEnvironmentOption hostEnvironmentOption)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BuildActivityAttribute : Attribute
    {
        public BuildActivityAttribute(HostEnvironmentOption hostEnvironmentOption)
        {
        }
    }

    public interface IBuildDetail
    {
        IBuildDefinition BuildDefinition { get; }
    }

    public interface IBuildDefinition
    {
        IBuildDefinitionSourceProvider GetDefaultSourceProvider();
    }

    public interface IBuildDefinitionSourceProvider
    {
        string Name { get; }

        IDictionary<string, string> Fields { get; }
    }

    /// <summary>The build agent's detail of a build.</summary>
    public class BuildDetail : IBuildDetail
    {
        public IBuildDefinition BuildDefinition { get; set; }
    }

    /// <summary>The build agent's build definition, with its source provider.</summary>
    public class BuildDefinition : IBuildDefinition
    {
        public IBuildDefinitionSourceProvider SourceProvider { get; set; }

        public IBuildDefinitionSourceProvider GetDefaultSourceProvider() => this.SourceProvider;
    }

    public class SourceProvider : IBuildDefinitionSourceProvider
    {
        public string Name { get; set; }

        public IDictionary<string, string> Fields { get; } = new Dictionary<string, string>();
    }
}

namespace Microsoft.TeamFoundation.Build.Common
{
    public static class BuildSourceProviders
    {
        public static bool IsGit(string name) => string.Equals(name, "TFGIT", StringComparison.OrdinalIgnoreCase);

        public static string GetProperty(IDictionary<string, string> fields, string name) => fields.TryGetValue(name, out string value) ? value : null;

        public static class GitProperties
        {
            public const string RepositoryUrl = "RepositoryUrl";
        }
    }
}

namespace Microsoft.TeamFoundation.Build.Activities.Extensions
{
    public interface IEnvironmentVariableExtension
    {
        T GetEnvironmentVariable<T>(ActivityContext context, string name);
    }

    public static class WellKnownEnvironmentVariables
    {
        public const string BuildDetail = "BuildDetail";
        public const string SourcesDirectory = "SourcesDirectory";
    }

    /// <summary>The build agent's environment: its variables by name.</summary>
    public class BuildEnvironment : Dictionary<string, object>, IEnvironmentVariableExtension
    {
        public T GetEnvironmentVariable<T>(ActivityContext context, string name) => (T)this[name];
    }
}

namespace Microsoft.TeamFoundation.Build.Workflow.Activities
{
    public class AgentSettings
    {
    }

    public static class BuildLog
    {
        public static void TrackBuildMessage(this CodeActivityContext context, string message) => Console.WriteLine(message);
    }
}

namespace Microsoft.TeamFoundation.Build.Workflow
{
    public enum BuildVerbosity
    {
    }
}
