/*
 * Holds a session id and a type name, both set once in the constructor.
 */
namespace CalsaTra.Service.Infra.OsUsers
{
    public class ActiveSession
    {
        public ActiveSession(uint sessionId, string typeName)
        {
            Id = sessionId;
            TypeName = typeName;
        }
        public uint Id { get; }
        public string TypeName { get; }
    }
}
