/*
 * Callbacks for an annotation connection: status changes, opening with a width and height,
 * closing, each drawn line, and clearing all lines.
 */
using VellaLix.Service.Types;

namespace VellaLix.Module.WebSocket
{
	public interface IAnnotationMgrCallbacks
	{
		void onAnnotationServerConnChanged(WSConnectionStatus status);
		void onAnnotationOpened(int width, int height);
		void onAnnotationClosed();
		void onAnnotationLineDrawed(DrawLineResponseData data);
		void onAnnotationAllLinesCleared();
	}
}
