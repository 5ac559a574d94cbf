using VellaLix.Module.DataCenter;
using VellaLix.Module.Log;
using VellaLix.Module.RestAPI;
using VellaLix.Module.WebSocket;

namespace VellaLix.Service
{
    // the UI side of the service: GalvelioServiceImpl hands it on to each module as that module's callbacks
    public interface IGalvelioServiceObserver : IRestAPICallBacks, IDatabaseMgrCallbacks, ILogUploaderCallbacks,
        IAccessMgrCallbacks, IWhiteboardMgrCallbacks, IAnnotationMgrCallbacks
    {
    }
}
