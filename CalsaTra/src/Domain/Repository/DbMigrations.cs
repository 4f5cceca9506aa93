/*
 * Keeps the names of completed migrations; the list starts empty, not null.
 */
using System.Collections.Generic;

namespace CalsaTra.Domain.Repository
{
    public class DbMigrations
    {
        public List<string> Completed { get; set; } = new();
    }
}
