/*
 * Builds a throwaway sources repository with branches master and feature and tag v1, then runs the
 * MirrorRepository activity, or the build agent's Main, against bare output repositories. Each
 * test compares refs between sources and output, reads the build log caught from standard output,
 * and checks the exception kept in failure. Some tests snapshot GUID-named temp directories before
 * and after to check that the run leaves no clone behind.
 */
using System;
using System.Activities;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Adapt.Build.Server.TFS.Activities.Git;
using Xunit;

public class MirrorTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own random folder, and
    /// Dispose deletes it with everything in it.
    /// </summary>
    private readonly string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "MirrorTests", Path.GetRandomFileName())).FullName;
    private readonly string sources;
    private Exception failure;

    public MirrorTests()
    {
        this.sources = Path.Combine(this.root, "sources");
        // Naming the first branch master keeps the log checks for refs/heads/master true whatever
        // git's default branch is.
        Git(this.root, "init -q -b master sources");
        // master and feature end on different commits and v1 tags the first, so a ref mirrored to
        // the wrong commit changes the Refs output.
        Git(this.sources, "commit -q --allow-empty -m one");
        Git(this.sources, "tag v1");
        Git(this.sources, "checkout -q -b feature");
        Git(this.sources, "commit -q --allow-empty -m two");
    }

    public void Dispose() => Directory.Delete(this.root, true);

    private static string Git(string directory, string arguments)
    {
        // The per-call identity lets commits succeed on a machine with no git user set. A non-zero
        // exit fails the test through the assert.
        ProcessStartInfo info = new ProcessStartInfo("git", "-c user.name=t -c user.email=t@t " + arguments) { WorkingDirectory = directory, RedirectStandardOutput = true, UseShellExecute = false };
        using (Process process = Process.Start(info))
        {
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return output;
        }
    }

    private string NewOutput(string name)
    {
        // Bare outputs accept a push to any branch, while a non-bare repository by default refuses
        // one to its checked-out branch.
        Git(this.root, "init -q --bare " + name);
        return Path.Combine(this.root, name);
    }

    /// <summary>
    /// Each line joins object name and ref name, so equal results mean the same refs pointing at
    /// the same commits.
    /// </summary>
    private static string Refs(string repository) => Git(repository, "for-each-ref --format=%(objectname)%(refname)");

    /// <summary>
    /// Only directories directly under the temp folder whose name parses as a GUID count here. A
    /// clone left behind by a run makes the list after it differ from the one before.
    /// </summary>
    private static string[] Clones() => Directory.GetDirectories(Path.GetTempPath()).Where(directory => Guid.TryParse(Path.GetFileName(directory), out _)).ToArray();

    /// <summary>Runs the activity as the build agent does, and gives the build log.</summary>
    private string Mirror(string sourceProvider, string outputRepositoryUrl)
    {
        // The activity runs alone, without the process template, with the environment the build
        // agent would give it.
        WorkflowInvoker invoker = new WorkflowInvoker(new MirrorRepository { OutputRepositoryUrl = new InArgument<string>(outputRepositoryUrl) });
        invoker.Extensions.Add(BuildAgent.Program.BuildEnvironmentFor(sourceProvider, this.sources));
        return this.Log(invoker.Invoke);
    }

    /// <summary>Runs a build and gives its log; what it throws is kept in failure.</summary>
    private string Log(Action build)
    {
        // The stub build log writes to Console.Out, so swapping it catches the log. The finally
        // block restores the runner's writer even when the build throws.
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            build();
        }
        catch (Exception ex)
        {
            // Keeping the exception rather than rethrowing lets a failing test still check the
            // log.
            this.failure = ex;
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    [Fact]
    public void MirrorsEveryBranchAndTagAndRemovesTheClone()
    {
        string[] clones = Clones();
        string output = this.NewOutput("output.git");

        string log = this.Mirror("TFGIT", output);

        Assert.Null(this.failure);
        Assert.Equal(Refs(this.sources), Refs(output));
        Assert.Contains("!!!RepositoryUrl: " + this.sources + Environment.NewLine, log);
        Assert.Contains("FILE COUNT: ", log);
        Assert.Contains("BRANCH: refs/heads/master" + Environment.NewLine, log);
        Assert.Contains("BRANCH: refs/heads/feature" + Environment.NewLine, log);
        Assert.Equal(clones, Clones());
    }

    [Fact]
    public void NonGitSourceProviderLogsAnEmptyRepositoryUrl()
    {
        string output = this.NewOutput("output.git");

        // TFVC is not the Git provider: the log starts with an empty URL, yet the refs are still
        // mirrored from the sources directory.
        string log = this.Mirror("TFVC", output);

        Assert.StartsWith("!!!RepositoryUrl: " + Environment.NewLine, log);
        Assert.Equal(Refs(this.sources), Refs(output));
    }

    [Fact]
    public void EmptyOutputRepositoryUrlDoesNothing()
    {
        // An empty URL gives an empty log and no exception.
        Assert.Equal("", this.Mirror("TFGIT", ""));
        Assert.Null(this.failure);
    }

    [Fact]
    public void OutputThatIsNoRepositoryLogsGitsMessageRemovesTheCloneAndFails()
    {
        string[] clones = Clones();
        // A plain directory is no repository, so the push fails and git's message must reach both
        // the exception and the log.
        string output = Directory.CreateDirectory(Path.Combine(this.root, "plain")).FullName;

        string log = this.Mirror("TFGIT", output);

        Assert.Contains("does not appear to be a git repository", this.failure.Message);
        Assert.Contains(this.failure.Message, log);
        Assert.Equal(clones, Clones());
    }

    [Fact]
    public void ProcessMirrorsToEachOutputRepositoryAndSkipsAnEmptyUrl()
    {
        string first = this.NewOutput("first.git");
        string second = this.NewOutput("second.git");
        int exitCode = 0;

        // The empty URL sits between two real ones. Exit code 0 and exactly two RepositoryUrl
        // lines show it was skipped while both real outputs were mirrored.
        string log = this.Log(() => exitCode = BuildAgent.Program.Main(new[] { this.sources, first, "", second }));

        Assert.Equal(0, exitCode);
        Assert.Equal(Refs(this.sources), Refs(first));
        Assert.Equal(Refs(this.sources), Refs(second));
        Assert.Equal(2, log.Split('\n').Count(line => line.StartsWith("!!!RepositoryUrl: ")));
    }
}
