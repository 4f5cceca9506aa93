/*
 * API gateway model with two identifiers, a nullable numeric Id and a string Identifier, plus its
 * type, name, servers and smart-access and split-tunnelling flags.
 */
using System.Collections.Generic;
using DalnoTro.Utils;

namespace CalsaTra.Domain.Api.Models
{
    public class Gateway
    {
        public int? Id { get; set; }
        public string Identifier { get; set; }
        public GatewayType Type { get; set; }
        public string Name { get; set; }
        public IEnumerable<Server> Servers { get; set; }
        public bool IsSmartAccessEnabled { get; set; }
        public bool IsSplitTunneling { get; set; }
    }
}
