/*
 * Copies the build's local Git repository to a destination repository as a TFS build workflow
 * step. Execute reads the build detail and sources folder from the workflow environment, then
 * clones the sources' .git folder into a new temp folder with all branches and no checkout. It
 * logs the clone's file count and branches, and passes the clone's .git folder and the output URL
 * to PushMirror. Each temp folder is recorded in CleanupDirectories, and TryToCleanup deletes it
 * after both success and failure. InvokeGit runs a git executable in a repository folder and
 * forwards its output to the build log.
 */
using Microsoft.TeamFoundation.Build.Activities.Extensions;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Build.Common;
using Microsoft.TeamFoundation.Build.Workflow.Activities;
using NGit.Api;
using NGit.Storage.File;
using Sharpen;
using System;
using System.Activities;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Adapt.Build.Server.TFS.Activities.Git
{
    /// <summary>
    /// Mirror a repository at this source repository's location to the specified output repository.
    /// </summary>
    [BuildExtension(HostEnvironmentOption.All)]
    [BuildActivity(HostEnvironmentOption.All)]
    public partial class MirrorRepository : CodeActivity
    {
        /// <summary>
        /// Creates an instance of MirrorRepository class.
        /// </summary>
        public MirrorRepository() : base()
        {
            // Created here so Execute can add to it straight away; entries are never removed, so
            // each later TryToCleanup call retries every folder added before.
            this.CleanupDirectories = new List<DirectoryInfo>();
        }

        /// <summary>
        /// Local (or Shared) path to the destination repository.
        /// </summary>
        [RequiredArgument]
        public InArgument<string> OutputRepositoryUrl { get; set; }

        /// <summary>
        /// List of directories to be cleaned up after mirroring.
        /// </summary>
        private List<DirectoryInfo> CleanupDirectories { get; set; }

        /// <summary>
        /// Attaches extensions for this activity.
        /// </summary>
        /// <param name="metadata">CodeActivityMetadata object.</param>
        protected override void CacheMetadata(CodeActivityMetadata metadata)
        {
            base.CacheMetadata(metadata);
        }

        /// <summary>
        /// Executes this activity, mirroring repository.
        /// </summary>
        /// <param name="Context">CodeActivityContext object.</param>
        protected override void Execute(CodeActivityContext Context)
        {
            // Check for null params.
            if (!string.IsNullOrEmpty(this.OutputRepositoryUrl.Get(Context)))
            {
                // When the output URL is null or empty, nothing below runs and no error is
                // reported.
                try
                {
                    // Get build information.
                    string RepositoryUrl = "";
                    IBuildDetail buildDetail = Context.GetExtension<IEnvironmentVariableExtension>().GetEnvironmentVariable<IBuildDetail>(Context, WellKnownEnvironmentVariables.BuildDetail);
                    var sourceProvider = buildDetail.BuildDefinition.GetDefaultSourceProvider();
                    // RepositoryUrl stays the empty string unless the default source provider is
                    // Git; here it is only logged, because the clone reads from the local sources
                    // folder.
                    if (BuildSourceProviders.IsGit(sourceProvider.Name))
                    {
                        RepositoryUrl = BuildSourceProviders.GetProperty(sourceProvider.Fields, BuildSourceProviders.GitProperties.RepositoryUrl);
                    }
                    string buildSources = Context.GetExtension<IEnvironmentVariableExtension>().GetEnvironmentVariable<string>(Context, WellKnownEnvironmentVariables.SourcesDirectory);

                    Context.TrackBuildMessage("!!!RepositoryUrl: " + RepositoryUrl);
                    DirectoryInfo src = new DirectoryInfo(Path.Combine(buildSources, ".git\\"));
                    // A new GUID gives each run its own empty folder under the system temp path.
                    DirectoryInfo dest = new DirectoryInfo(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + "\\"));
                    // A failure to create the folder is ignored; the clone then fails and the
                    // catch block below handles it.
                    try { dest.Create(); } catch { }
                    // The folder is registered before cloning, so a clone that fails partway is
                    // still deleted.
                    this.CleanupDirectories.Add(dest);

                    CloneCommand clone = new CloneCommand();
                    clone.SetURI(src.FullName);
                    clone.SetDirectory(dest.FullName);
                    clone.SetCloneAllBranches(true);
                    clone.SetNoCheckout(true);
                    // A non-bare clone puts its repository in a .git subfolder of dest, which is
                    // why PushMirror is given dest plus ".git".
                    clone.SetBare(false);
                    // The clone's repository is closed so its files are not held open when the clone
                    // is removed.
                    clone.Call().GetRepository().Close();

                    FileRepository fileRepository = new FileRepository(dest.FullName);
                    NGit.Api.Git git = new NGit.Api.Git(fileRepository);

                    dest.Refresh();
                    Context.TrackBuildMessage("FILE COUNT: " + dest.GetFiles("*.*", SearchOption.AllDirectories).Count());

                    foreach (var refs in git.BranchList().Call())
                    {
                        Context.TrackBuildMessage("BRANCH: " + refs.GetName());
                    }
                    // Closed before pushing and cleanup so the repository files are not held open
                    // when the folder is deleted.
                    fileRepository.Close();

                    // The Uri constructor throws on a malformed URL, which lands in the catch
                    // block like any push failure.
                    PushMirror(new DirectoryInfo(Path.Combine(dest.FullName, ".git\\")), new Uri(this.OutputRepositoryUrl.Get(Context)));
                }
                catch (Exception ex)
                {
                    // The original stack trace is written to the build log here, before the
                    // exception is rethrown.
                    Context.TrackBuildMessage(ex.Message + " " + ex.StackTrace);
                    TryToCleanup();
                    throw ex;
                }
                // Atempt to cleanup.
                TryToCleanup();
            }
        }

        /// <summary>
        /// Runs GitExeFile with Command as its whole argument string, with RepositoryDirectory as
        /// the working folder, and copies any non-blank output and error text into the build log.
        /// </summary>
        private static void InvokeGit(CodeActivityContext Context, FileInfo GitExeFile, DirectoryInfo RepositoryDirectory, string Command)
        {
            // A null or missing executable throws instead of starting a process.
            if (GitExeFile != null && GitExeFile.Exists)
            {
                ProcessStartInfo info = new ProcessStartInfo();
                info.FileName = GitExeFile.FullName;
                info.RedirectStandardError = true;
                info.RedirectStandardOutput = true;
                // Shell execution must be off for standard output and error to be redirected.
                info.UseShellExecute = false;
                info.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                info.CreateNoWindow = true;
                info.Arguments = Command;
                info.WorkingDirectory = RepositoryDirectory.FullName;

                Process process = new Process();
                process.StartInfo = info;
                process.Start();

                // Standard error is read alongside standard output, so neither pipe can fill and block git.
                System.Threading.Tasks.Task<string> ErrorReader = process.StandardError.ReadToEndAsync();
                string OutputMessage = process.StandardOutput.ReadToEnd();
                if (!string.IsNullOrWhiteSpace(OutputMessage))
                {
                    Context.TrackBuildMessage(OutputMessage);
                }
                // Result blocks until git closes its error stream, which happens after standard
                // output has been fully read.
                string ErrorMessage = ErrorReader.Result;
                if (!string.IsNullOrWhiteSpace(ErrorMessage))
                {
                    Context.TrackBuildMessage(ErrorMessage);
                }

                // The wait comes after both streams are drained, so git cannot stall on a full
                // pipe while this call waits.
                process.WaitForExit();
                process.Close();
            }
            else
            {
                throw new Exception(@"""git.exe"" not found.");
            }
        }

        /// <summary>
        /// Cleans up build directories.
        /// </summary>
        private void TryToCleanup()
        {
            foreach (DirectoryInfo dir in this.CleanupDirectories)
            {
                try
                {
                    // Deletes recursively; any error is swallowed per folder so the remaining
                    // folders are still attempted.
                    dir.Delete(true);
                }
                catch
                {
                }
            }
        }
    }
}
