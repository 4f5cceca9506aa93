/*
 * Command with no data, told apart from the app logs command only by its type.
 */
namespace CalsaTra.Domain2.Log;

public class GoToServiceLogsCmd { }
