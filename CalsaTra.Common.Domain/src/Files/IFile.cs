using System.Threading.Tasks;

namespace CalsaTra.Common.Domain.Files;

/// <summary>
/// Defines a set of operations on file(s).
/// </summary>
public interface IFile
{
    /// <summary>
    /// Checks if a file exists in a specified path
    /// </summary>
    /// <param name="path">A file path</param>
    /// <returns>True if exists; False otherwise</returns>
    Task<bool> Exists(string path);
}
