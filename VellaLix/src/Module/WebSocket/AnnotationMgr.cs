/*
 * Runs annotations on the whiteboard drawing machinery it inherits. Whiteboard events come back
 * through a private adapter that forwards each one, with its arguments unchanged, to the matching
 * annotation callback. Annotation state is converted into whiteboard state so that the inherited
 * handler processes it.
 */
using WinXYSDK;
using VellaLix.Service.Types;

namespace VellaLix.Module.WebSocket
{
    // The annotation counterpart of WhiteboardMgr: the same drawing protocol over its own websocket,
    // reporting through IAnnotationMgrCallbacks.
    class AnnotationMgr : WhiteboardMgr
    {
        /// <summary>
        /// The adapter is created inside the base call, so the base only ever holds an
        /// IWhiteboardMgrCallbacks, and the class name is passed as the base's fourth argument.
        /// </summary>
        public AnnotationMgr(RestAPI.RestAPI restAPI, IAnnotationMgrCallbacks callbacks, WinDeviceType winClientType)
            : base(restAPI, new AnnotationCallbacks(callbacks), winClientType, typeof(AnnotationMgr).Name)
        {
        }

        public void onAnnotationStateChanged(AnnotationStateInfoManaged info, bool isOpenBySelf)
        {
            // Only data is copied from info into a new whiteboard state, so nothing else from info
            // reaches the inherited handler.
            WhiteboardStateInfoManaged state = new WhiteboardStateInfoManaged();
            state.data = info.data;
            onWhiteboardStateChanged(state, isOpenBySelf);
        }

        private class AnnotationCallbacks : IWhiteboardMgrCallbacks
        {
            private IAnnotationMgrCallbacks mCallbacks;

            public AnnotationCallbacks(IAnnotationMgrCallbacks callbacks)
            {
                mCallbacks = callbacks;
            }

            public void onWhiteboardServerConnChanged(WSConnectionStatus status)
            {
                mCallbacks.onAnnotationServerConnChanged(status);
            }

            public void onWhiteboardOpened(int width, int height)
            {
                mCallbacks.onAnnotationOpened(width, height);
            }

            public void onWhiteboardClosed()
            {
                mCallbacks.onAnnotationClosed();
            }

            public void onWhiteboardLineDrawed(DrawLineResponseData data)
            {
                mCallbacks.onAnnotationLineDrawed(data);
            }

            public void onWhiteboardAllLinesCleared()
            {
                mCallbacks.onAnnotationAllLinesCleared();
            }
        }
    }
}
