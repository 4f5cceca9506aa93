namespace CalsaTra.Infrastructure.Api.Models
{
	// Avoid changing order, because integer is a part of API contract.
	public enum VpnProtocol
	{
		Unknown = -1,
		OpenvpnTcp = 0,
		OpenvpnUdp = 1,
		Valsalia = 2,
	}
}
