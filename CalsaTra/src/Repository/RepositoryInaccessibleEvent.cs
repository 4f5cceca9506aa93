/*
 * Event carrying, as a single string, the full file names of a repository that cannot be accessed.
 */
namespace CalsaTra.Repository;

public class RepositoryInaccessibleEvent
{
    public RepositoryInaccessibleEvent(string fullFileNames)
    {
        FullFileNames = fullFileNames;
    }

    public string FullFileNames { get; }
}
