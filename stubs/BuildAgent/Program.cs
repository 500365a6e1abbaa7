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
            string sources = Path.GetFullPath(args[0]);
            SourceProvider git = new SourceProvider { Name = "TFGIT" };
            git.Fields[BuildSourceProviders.GitProperties.RepositoryUrl] = sources;
            WorkflowInvoker invoker = new WorkflowInvoker(new TfsBuild.Process { OuputRepositoryUrls = new InArgument<string[]>(args.Skip(1).ToArray()) });
            invoker.Extensions.Add(new BuildEnvironment
            {
                { WellKnownEnvironmentVariables.BuildDetail, new BuildDetail { BuildDefinition = new BuildDefinition { SourceProvider = git } } },
                { WellKnownEnvironmentVariables.SourcesDirectory, sources }
            });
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
    }
}
