/*
 * Command with no data; its type alone identifies the request to handlers.
 */
namespace CalsaTra.Domain2.Log;

public class GoToAppLogsCmd { }
