/*
 * Names the whiteboard command kinds and declares whiteboard callbacks that match the annotation
 * ones member for member, using the same DrawLineResponseData.
 */
using VellaLix.Service.Types;

namespace VellaLix.Module.WebSocket
{
	public enum WhiteboardCommandType
	{
		START_STOP = 0,
		DRAW_LINE = 1,
		CLEAR_ALL_LINES = 2,
		GET_EXISTING_LINES = 3,
		UNDO = 4,
		REDO = 5,
		GET_PAGES = 6,
		PAGE_LIST = 7,
		/// <summary>
		/// UNKNOWN sits well apart from the 0 to 7 run, so adding a command at 8 does not collide
		/// with it.
		/// </summary>
		UNKNOWN = 520
	}

	public interface IWhiteboardMgrCallbacks
	{
		void onWhiteboardServerConnChanged(WSConnectionStatus status);
		void onWhiteboardOpened(int width, int height);
		void onWhiteboardClosed();
		void onWhiteboardLineDrawed(DrawLineResponseData data);
		void onWhiteboardAllLinesCleared();
	}
}
