/*
 * Event payload holding, as one string, the file names of a repository that could not be accessed.
 */
namespace CalsaTra.Domain.Repository
{
    public class RepositoryInaccessibleEvent
    {
        public RepositoryInaccessibleEvent(string fullFileNames)
        {
            FullFileNames = fullFileNames;
        }

        public string FullFileNames { get; }
    }
}
