/*
 * Describes the operating system with a display name, a version string and numeric version parts.
 */
namespace CalsaTra.Common.Domain.Os {
	public interface IOsInfo {
		string FriendlyName { get; }
		string Version { get; }
		int Major { get; }
		int? Build { get; }
		int? Revision { get; }
	}
}
