using NGit.Storage.File;
using System;
using System.IO;

namespace Adapt.Build.Server.TFS.Activities.Git
{
    public partial class MirrorRepository
    {
        /// <summary>
        /// Pushes every branch and every tag of a repository to the output repository, replacing what the
        /// output holds under the same names.
        /// </summary>
        /// <param name="RepositoryDirectory">The .git folder of the repository to mirror.</param>
        /// <param name="OutputRepository">The repository to mirror to.</param>
        private static void PushMirror(DirectoryInfo RepositoryDirectory, Uri OutputRepository)
        {
            NGit.Api.Git git = new NGit.Api.Git(new FileRepository(RepositoryDirectory.FullName));
            git.Push().SetRemote(OutputRepository.AbsoluteUri).SetPushAll().SetPushTags().SetForce(true).Call();
            git.GetRepository().Close();
        }
    }
}
