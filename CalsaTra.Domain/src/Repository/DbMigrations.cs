/*
 * Stored record of completed migration ids, read and written as one value.
 */
using System.Collections.Generic;

namespace CalsaTra.Domain.Repository
{
    public class DbMigrations
    {
        public List<string> Completed { get; set; } = new List<string>();
    }
}
