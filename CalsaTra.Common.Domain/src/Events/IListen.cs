namespace CalsaTra.Common.Domain.Events {
	/// <summary>
	/// Marks a subscriber of <see cref="IEvents"/>; the handled messages come from its <see cref="IListen{T}"/> interfaces.
	/// </summary>
	public interface IListen {
	}

	/// <summary>
	/// A listener whose handlers finish before the regular listeners receive the same message.
	/// </summary>
	public interface IVipListen {
	}
}
