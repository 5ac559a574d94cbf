/*
 * Names the kinds of log that can be uploaded and declares the callbacks that report an upload's
 * progress and result, each tagged with its LogType.
 */
namespace VellaLix.Module.Log
{
    public enum LogType
    {
        LOG_TYPE_APP = 0,       //常规客户端日志
        LOG_TYPE_APP_CRASH = 1, //客户端crash
        LOG_TYPE_AE_DIAGNOSIS = 2,  //视频解码的问题诊断
        LOG_TYPE_AE_DUMPER = 3      //视频解码的Dumper
    }

    public interface ILogUploaderCallbacks
    {
        void onLogUploadResult(LogType type, bool result, int errorCode);
        void onLogUploadProgress(LogType type, int progress);
    }
}
