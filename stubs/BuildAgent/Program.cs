// Stand-in for the TFS build agent, and the project's start: it sets up the build's environment for a Git sources
// directory and runs the mirror build process template to each output repository URL.
using System;
using System.Activities;
using System.IO;
using System.Linq;
using Microsoft.TeamFoundation.Build.Activities.Extensions;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Build.Common;

namespace BuildAgent
{
    public static class Program
    {
        /// <summary>BuildAgent.exe SOURCES_DIRECTORY OUTPUT_REPOSITORY_URL...</summary>
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: BuildAgent.exe SOURCES_DIRECTORY OUTPUT_REPOSITORY_URL...");
                return 2;
            }
            WorkflowInvoker invoker = new WorkflowInvoker(new TfsBuild.Process { OuputRepositoryUrls = new InArgument<string[]>(args.Skip(1).ToArray()) });
            invoker.Extensions.Add(BuildEnvironmentFor("TFGIT", Path.GetFullPath(args[0])));
            try
            {
                invoker.Invoke();
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Build failed: " + ex.Message);
                return 1;
            }
        }

        /// <summary>The environment of a build of the sources directory, whose definition has the named source provider.</summary>
        public static BuildEnvironment BuildEnvironmentFor(string sourceProvider, string sources)
        {
            SourceProvider provider = new SourceProvider { Name = sourceProvider };
            provider.Fields[BuildSourceProviders.GitProperties.RepositoryUrl] = sources;
            return new BuildEnvironment
            {
                { WellKnownEnvironmentVariables.BuildDetail, new BuildDetail { BuildDefinition = new BuildDefinition { SourceProvider = provider } } },
                { WellKnownEnvironmentVariables.SourcesDirectory, sources }
            };
        }
    }
}
