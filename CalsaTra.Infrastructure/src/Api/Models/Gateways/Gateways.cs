/*
 * Gateways grouped into shared and private lists, both starting empty rather than null.
 */
using System.Collections.Generic;

namespace CalsaTra.Infrastructure.Api.Models.Gateways
{
    public class Gateways
    {
        public List<Gateway> Shared { get; set; } = new List<Gateway>();
        public List<Gateway> Private { get; set; } = new List<Gateway>();
    }
}
