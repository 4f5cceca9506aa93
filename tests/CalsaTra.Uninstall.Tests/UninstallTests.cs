/*
 * Runs the uninstaller's entry point in-process against a temporary tree of three home folders.
 * alice and bob each have a product folder holding a log plus unrelated folders, and carol has
 * nothing. The constructor points HOME at alice, and Dispose restores HOME and deletes the tree,
 * so every test starts from the same layout. Each test checks which actions ran by reading the
 * uninstall log and seeing which folders remain.
 */
using System;
using System.IO;
using CalsaTra.Uninstall.UninstallActions;

namespace CalsaTra.Uninstall.Tests;

/// <summary>
/// Runs the uninstaller's Main on a temporary profile tree: HOME names one profile, so its parent
/// holds every profile the code walks.
/// </summary>
public sealed class UninstallTests : IDisposable
{
    /// <summary>
    /// A fresh temp directory for each test instance; everything the uninstaller may touch lives
    /// under it.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("uninstall").FullName;
    /// <summary>
    /// Holds the original HOME, read before the constructor overwrites it, so Dispose can restore
    /// it.
    /// </summary>
    private readonly string _home = Environment.GetEnvironmentVariable("HOME");

    public UninstallTests()
    {
        foreach (var user in new[] { "alice", "bob" })
        {
            Directory.CreateDirectory(ProductFolder(user, "log"));
            // The file makes each product folder non-empty, so removing it must be recursive.
            File.WriteAllText(Path.Combine(ProductFolder(user, "log"), "app.log"), "x");
            Directory.CreateDirectory(Path.Combine(_root, "home", user, "AppData", "Roaming", "Other"));
            Directory.CreateDirectory(Path.Combine(_root, "home", user, "Documents"));
        }
        // carol has no AppData at all, so walking the profiles must cope with a profile that lacks
        // the product folder.
        Directory.CreateDirectory(Path.Combine(_root, "home", "carol"));
        Environment.SetEnvironmentVariable("HOME", Path.Combine(_root, "home", "alice"));
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", _home);
        Directory.Delete(_root, true);
    }

    private string ProductFolder(string user, string sub = "") =>
        Path.Combine(_root, "home", user, "AppData", "Roaming", "CalsaTra", sub);

    /// <summary>
    /// The /log: argument names setup.log, but the tests read NL.Uninstall.setup.log from the same
    /// folder.
    /// </summary>
    private string LogArg => "/log:" + Path.Combine(_root, "setup.log");

    private string LogFile => Path.Combine(_root, "NL.Uninstall.setup.log");

    /// <summary>
    /// Invokes the assembly's Main through reflection, passing the whole args array as its single
    /// parameter.
    /// </summary>
    private static void Run(params string[] args) =>
        typeof(IUninstallAction).Assembly.EntryPoint!.Invoke(null, new object[] { args });

    [Fact]
    public void RemoveUserFiles_DeletesTheProductFolderOfEveryProfileAndLeavesTheRest()
    {
        Run(LogArg, "REMOVE_USER_FILES");

        Assert.False(Directory.Exists(ProductFolder("alice")));
        Assert.False(Directory.Exists(ProductFolder("bob")));
        Assert.True(Directory.Exists(Path.Combine(_root, "home", "bob", "AppData", "Roaming", "Other")));
        Assert.True(Directory.Exists(Path.Combine(_root, "home", "alice", "Documents")));
        Assert.True(Directory.Exists(Path.Combine(_root, "home", "carol")));
        // Naming REMOVE_USER_FILES alone must not also run the tap adapter removal.
        Assert.DoesNotContain("Ending tap", File.ReadAllText(LogFile));
    }

    [Theory]
    [InlineData(null, false, false)] // no arguments: nothing runs and no log is written
    [InlineData("", true, true)] // the log argument alone: every action runs
    [InlineData("TAP_ADAPTER", true, false)] // named: only that action
    public void Arguments_SelectTheActions(string actions, bool tapRemoved, bool filesRemoved)
    {
        Run(actions switch
        {
            null => Array.Empty<string>(),
            "" => new[] { LogArg },
            _ => new[] { LogArg, actions },
        });

        Assert.Equal(actions != null, File.Exists(LogFile));
        var log = actions == null ? "" : File.ReadAllText(LogFile);
        // Both adapter names must appear for the removal to count. With no arguments the log text
        // is empty, so the check yields false.
        Assert.Equal(tapRemoved, log.Contains("Ending tap (taplorberelteams) uninstall") && log.Contains("Ending tap (tapcalsatra) uninstall"));
        Assert.Equal(filesRemoved, !Directory.Exists(ProductFolder("bob")));
    }
}
