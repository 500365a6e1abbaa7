// Replacement for NGit (a .NET port of JGit, with Sharpen), which no registry here serves: the members that the
// build activity calls, each doing its work through the git command. A failing git throws with git's message.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using NGit.Storage.File;
using Sharpen;

namespace Sharpen
{
    /// <summary>A file system path, as the port's commands take it.</summary>
    public class FilePath
    {
        private readonly string path;

        public FilePath(string path)
        {
            this.path = path;
        }

        public static implicit operator FilePath(string path) => new FilePath(path);

        public override string ToString() => this.path;
    }
}

namespace NGit
{
    /// <summary>A named reference, such as refs/heads/master.</summary>
    public class Ref
    {
        private readonly string name;

        internal Ref(string name)
        {
            this.name = name;
        }

        public string GetName() => this.name;
    }
}

namespace NGit.Storage.File
{
    /// <summary>A repository on disk, given by its work tree or its .git folder.</summary>
    public class FileRepository
    {
        private readonly string directory;

        public FileRepository(string directory)
        {
            this.directory = directory;
        }

        /// <summary>Releases the repository; each git call here is a process of its own, so none holds files open.</summary>
        public void Close()
        {
        }

        internal string Run(params string[] arguments) => Run(this.directory, arguments);

        /// <summary>Runs git in workingDirectory and gives its output.</summary>
        internal static string Run(string workingDirectory, IEnumerable<string> arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("git", string.Join(" ", arguments.Select(argument => "\"" + argument.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"")))
            {
                WorkingDirectory = workingDirectory,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            using (Process process = Process.Start(info))
            {
                Task<string> error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    // A failing git gives an InvalidOperationException carrying git's standard
                    // error. NGit, following JGit, throws its own GitAPIException types instead.
                    throw new InvalidOperationException(error.Result.Trim());
                }
                return output;
            }
        }
    }
}

namespace NGit.Api
{
    public class CloneCommand
    {
        private string uri;
        private FilePath directory;
        private bool cloneAllBranches;
        private bool noCheckout;
        private bool bare;

        public CloneCommand SetURI(string uri)
        {
            this.uri = uri;
            return this;
        }

        public CloneCommand SetDirectory(FilePath directory)
        {
            this.directory = directory;
            return this;
        }

        public CloneCommand SetCloneAllBranches(bool cloneAllBranches)
        {
            this.cloneAllBranches = cloneAllBranches;
            return this;
        }

        public CloneCommand SetNoCheckout(bool noCheckout)
        {
            this.noCheckout = noCheckout;
            return this;
        }

        public CloneCommand SetBare(bool bare)
        {
            this.bare = bare;
            return this;
        }

        /// <summary>Clones; with all branches, each branch of the source is a branch of the clone.</summary>
        public Git Call()
        {
            List<string> arguments = new List<string> { "clone" };
            if (this.noCheckout)
            {
                arguments.Add("--no-checkout");
            }
            if (this.bare)
            {
                arguments.Add("--bare");
            }
            arguments.Add(this.uri);
            arguments.Add(this.directory.ToString());
            FileRepository.Run(null, arguments);
            FileRepository repository = new FileRepository(this.directory.ToString());
            if (this.cloneAllBranches)
            {
                // With all branches, each source branch becomes a local branch under refs/heads.
                // JGit's clone keeps them as remote-tracking refs under refs/remotes/origin.
                repository.Run("fetch", "--update-head-ok", "origin", "+refs/heads/*:refs/heads/*");
            }
            return new Git(repository);
        }
    }

    public class Git
    {
        private readonly FileRepository repository;

        public Git(FileRepository repository)
        {
            this.repository = repository;
        }

        public FileRepository GetRepository() => this.repository;

        public ListBranchCommand BranchList() => new ListBranchCommand(this.repository);

        public PushCommand Push() => new PushCommand(this.repository);
    }

    public class ListBranchCommand
    {
        private readonly FileRepository repository;

        internal ListBranchCommand(FileRepository repository)
        {
            this.repository = repository;
        }

        public IList<Ref> Call() => this.repository.Run("for-each-ref", "--format=%(refname)", "refs/heads")
            .Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(name => new Ref(name)).ToList();
    }

    public class PushCommand
    {
        private readonly FileRepository repository;
        private readonly List<string> refSpecs = new List<string>();
        private string remote;
        private bool force;

        internal PushCommand(FileRepository repository)
        {
            this.repository = repository;
        }

        public PushCommand SetRemote(string remote)
        {
            this.remote = remote;
            return this;
        }

        /// <summary>Pushes every branch.</summary>
        public PushCommand SetPushAll()
        {
            this.refSpecs.Add("refs/heads/*:refs/heads/*");
            return this;
        }

        /// <summary>Pushes every tag.</summary>
        public PushCommand SetPushTags()
        {
            this.refSpecs.Add("refs/tags/*:refs/tags/*");
            return this;
        }

        public PushCommand SetForce(bool force)
        {
            this.force = force;
            return this;
        }

        /// <summary>
        /// This stub returns nothing, and a push git rejects throws. In NGit, as in JGit, Call
        /// returns the push results, and a ref the remote rejects shows up as a status in those
        /// results rather than as an exception.
        /// </summary>
        public void Call() => this.repository.Run(new[] { "push", this.remote }.Concat(this.refSpecs.Select(refSpec => (this.force ? "+" : "") + refSpec)).ToArray());
    }
}
