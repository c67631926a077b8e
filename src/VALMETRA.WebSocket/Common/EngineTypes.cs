/*
 * Selects the engine implementation; SuperSocket is the only value the factories accept.
 */
namespace VALMETRA.WebSocket.Common
{
    public enum EngineTypes
    {
        SuperSocket = 0
    }
}
