/*
 * Mirrors one node of the API server tree. Nodes nest through Bundles, and the deserializer reads
 * Technologies only from "connection" nodes two levels down.
 */
using System.Collections.Generic;

namespace CalsaTra.Infrastructure.Api.Models
{
    public class ServersBundle
    {
        public int? Id { get; set; }
        
        public string Identifier { get; set; }
        
        public string Name { get; set; }
        
        public string Type { get; set; }
        
        public bool SmartAccessEnabled { get; set; }
        
        public IList<Technology> Technologies { get; set; } = new List<Technology>();

        public IList<ServersBundle> Bundles { get; set; } = new List<ServersBundle>();
    }
}
