/*
 * Gathers the client's log folder into a zip archive and posts it to the log server, and also
 * uploads audio-enhancement folders and crash dumps, reporting each result and progress through
 * ILogUploaderCallbacks. The public entry points queue their work on a single Handler. Log uploads
 * copy the log folder into a staging folder, compress it, read the archive into memory and post it
 * asynchronously; handleLogUploadResult then deletes the staging folder and, on success, renames
 * pending dumps with the upload suffix so that the next scan deletes them. Audio data is zipped in
 * place and posted synchronously in chunks. mComments, mCurLogType and uploadFromNconsole are
 * shared fields that each upload overwrites.
 */
using Newtonsoft.Json;
using ICSharpCode.SharpZipLib.Zip;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using VellaLix.Utils.Common;
using VellaLix.Utils;
using VellaLix.Utils.http;
using VellaLix.Module.RestAPI;
using VellaLix.Module.DataCenter;
using VellaLix.Module.Log;
using VellaLix.Service.Types;
namespace VellaLix.Module.Log
{ 
    public class LogUploader
    {
        /// <summary>
        /// Logger named after the class's short name.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(LogUploader).Name);
        /// <summary>
        /// Created in the constructor and nulled by shutdown; public methods post their work to it
        /// with postAction instead of running it inline.
        /// </summary>
        private Handler mHandler;
        /// <summary>
        /// Set only by updateLogServer: false until a non-empty server string arrives. While false,
        /// no new archive is built, but an archive already on disk is still sent by
        /// startZipUploadLogs.
        /// </summary>
        private bool IsLogServerValid;
        /// <summary>
        /// When true, handleLogUploadResult skips the result callback. It is reset after every
        /// asynchronous response.
        /// </summary>
        private bool uploadFromNconsole = false;
        private RestAPI.RestAPI mRestAPI;
        private ILogUploaderCallbacks mCallbacks;
        /// <summary>
        /// Comment tag of the most recent upload. updateLogServer reuses it when it resends an
        /// archive that is still on disk.
        /// </summary>
        private string mComments = "desk_feedback";
        /// <summary>
        /// Suffix given to dumps after a successful upload. Dumps that already carry it are deleted
        /// on the next scan instead of being uploaded again.
        /// </summary>
        private string unloadCrashfilePostFix = "_upload.dmp";
        private string STR_LOG_FOLDER;
        private string STR_LOG_UPLOAD_FOLDER;
        private string STR_LOG_UPLOAD_ZIP_PATH;

        /// <summary>
        /// Total size and bytes sent so far for the current audio upload; AeDataUploadLength turns
        /// them into a percentage.
        /// </summary>
        private long mAEDataToSendTotalLen = 0;
        private long mAEDataSendLen = 0;
        private string mAEDataPath = string.Empty;
        /// <summary>
        /// Type reported with every callback. Whichever upload ran last sets it.
        /// </summary>
        private LogType mCurLogType = LogType.LOG_TYPE_APP;

        /// <summary>
        /// Start of the comments tag. The value "Bruce" also selects the device/SN query layout in
        /// both startSendCommands overloads.
        /// </summary>
        private string STR_CLIENT_TYPE = "WinPC";

        public string mDeviceType = "PCClient";

        public LogUploader(RestAPI.RestAPI restAPI, ILogUploaderCallbacks callbacks, string appDataPath, WinDeviceType winClientType)
        {
            // Adds a trailing backslash so that the concatenations below form valid paths; for
            // example, "C:\data" becomes "C:\data\" and the log folder becomes "C:\data\log\".
            if (!appDataPath.EndsWith("\\"))
                appDataPath += "\\";

            STR_LOG_FOLDER = appDataPath + "log\\";
            STR_LOG_UPLOAD_FOLDER = appDataPath + "full_log\\";
            STR_LOG_UPLOAD_ZIP_PATH = STR_LOG_UPLOAD_FOLDER + "galvelio_desk.zip";

            mRestAPI = restAPI;
            mCallbacks = callbacks;
            mHandler = new Handler("LogMgrThread");
            IsLogServerValid = false;
            // BRUCE changes only STR_CLIENT_TYPE, and DISPATCHER_CLIENT changes only mDeviceType;
            // every other type keeps "WinPC" and "PCClient".
            if (winClientType == WinDeviceType.BRUCE)
                STR_CLIENT_TYPE = "Bruce";
            else if (winClientType == WinDeviceType.DISPATCHER_CLIENT)
            {
                mDeviceType = "PCDispatcher";
            }
        }
        public void shutdown()
        {
            // Can be called more than once. After it, uploadLog, updateLogServer and
            // uploadAudioEnhancement would post to a null handler, so it must be the last call.
            if (mHandler != null)
            {
                mHandler.shutdown();
                mHandler = null;
            }
        }

        public void uploadLog(string comment, bool fromConsole = false)
        {
            mHandler.postAction(() => { doUpload(comment, fromConsole); });
        }

        private void doUpload(string comment, bool fromConsole)
        { 
            // Resets the type to APP so that a type left over from a crash or audio upload is not
            // reported for this feedback upload.
            mCurLogType = LogType.LOG_TYPE_APP;
            uploadFromNconsole = fromConsole;
            startZipUploadLogs(comment);
        }

        public void updateLogServer(string logServer)
        {
            log.Info("onServerConfigDataChanged");
            // A null or empty server disables building new archives until a non-empty value
            // arrives.
            if (logServer == null || logServer == "")
            {
                IsLogServerValid = false;
            }
            else
            {
                IsLogServerValid = true;
                // An archive still on disk means an earlier upload never got a response, since
                // handleLogUploadResult deletes the whole staging folder. It is resent under the
                // last stored comment.
                if (File.Exists(STR_LOG_UPLOAD_ZIP_PATH))
                {
                    mHandler.postAction(() => { startZipUploadLogs(mComments); });
                }
                // Queues the crash-dump check after the resend queued above.
                uploadLastCrashLog();
                
            }
        }

        private void uploadLastCrashLog()
        {
            mHandler.postAction(() => { doUploadLastCrash(); });
        }
        private List<string> getUnloadCrashfiles()
        {
            // Searches the log folder and all its subfolders for dumps. Directory.GetFiles throws
            // DirectoryNotFoundException if the log folder is missing.
            string[] aFile = System.IO.Directory.GetFiles(STR_LOG_FOLDER, "*.dmp", System.IO.SearchOption.AllDirectories);
            List<string> list = new List<string>();
            foreach (String aFileLoop in aFile)
            {
                // Besides listing dumps, the scan deletes those already marked uploaded; for
                // example, app.dmp is listed and app_upload.dmp is removed.
                if (!aFileLoop.EndsWith(unloadCrashfilePostFix))
                {
                    list.Add(aFileLoop);
                }else
                {
                    System.IO.File.Delete(aFileLoop);
                }
            }
            // Returns null instead of an empty list, and every caller tests for null.
            if (list.Count == 0)
            {
                return null;
            }
            return list;
        }
        private  void doUploadLastCrash()
        {
            try
            {
                // The crash type is set before the server check, so even an early return leaves
                // mCurLogType as CRASH.
                mCurLogType = LogType.LOG_TYPE_APP_CRASH;
                if (!IsLogServerValid)
                {
                    log.Error("Log server is empty, log can't be uploaded");
                    return;
                }
                List<string> unloadCrashfiles = getUnloadCrashfiles();
                // With no pending dumps this returns from inside the try, so no archive is built
                // or sent.
                if (unloadCrashfiles == null)
                {
                    return;
                }
                // Overwrites the shared comment, which a later updateLogServer resend will then
                // reuse.
                mComments = "Crashed auto upload";
                // CopyFiles takes only top-level files from the log folder, while the dump scan is
                // recursive, so the archive holds the whole top-level log folder rather than only
                // the dumps.
                CopyFiles(STR_LOG_FOLDER, STR_LOG_UPLOAD_FOLDER);
                CompressDirectory(STR_LOG_UPLOAD_FOLDER, STR_LOG_UPLOAD_ZIP_PATH);
            }
            catch (Exception ex)
            {
                log.Error("startZipUploadLogs exception: " + ex);
            }
            // Runs even after an exception above and sends whatever archive exists. isCrashed=true
            // selects the "_crash_" tag.
            if (Directory.Exists(STR_LOG_UPLOAD_FOLDER))
            {
                if (File.Exists(STR_LOG_UPLOAD_ZIP_PATH))
                {
                    startSendCommands(mComments, true, true, true);
                }
            }
        }
        public void startZipUploadLogs(string comments)
        {
            try
            {
                mComments = comments;
                // An existing archive takes priority: it is sent unchanged, no new logs are
                // collected, and the IsLogServerValid check below is skipped.
                if (Directory.Exists(STR_LOG_UPLOAD_FOLDER))
                {
                    if (File.Exists(STR_LOG_UPLOAD_ZIP_PATH))
                    {
                        startSendCommands(comments, true, true, false);
                        log.Info("upload pending zip file to server");
                        return;
                    }
                }
                
                if(!IsLogServerValid)
                {
                    log.Error("Log server is empty, log can't be uploaded");
                    return;
                }
                // Staging copy first, then compression of that copy; the zip path lies inside the
                // staging folder.
                CopyFiles(STR_LOG_FOLDER, STR_LOG_UPLOAD_FOLDER);
                CompressDirectory(STR_LOG_UPLOAD_FOLDER, STR_LOG_UPLOAD_ZIP_PATH);
            }
            catch (Exception ex)
            {
                log.Error("startZipUploadLogs exception: " + ex);
            }
            // Reached after the archive is built or after an exception; the send happens only if
            // an archive actually exists.
            if (Directory.Exists(STR_LOG_UPLOAD_FOLDER))
            {
                if (File.Exists(STR_LOG_UPLOAD_ZIP_PATH))
                {
                    startSendCommands(comments, true, true, false);
                }
            }
        }
        /// <summary>
        /// Zips every file under sInDir using names relative to it. iDirLen is the prefix length to
        /// strip: for "C:\a\full_log\" it is 14, so "C:\a\full_log\x.log" is stored as "x.log";
        /// without the trailing separator, one is added to skip it.
        /// </summary>
        private void CompressDirectory(string sInDir, string sOutFile)
        {
            // The file list is taken before the archive is created, so an output zip placed inside
            // sInDir is not added to itself.
            string[] sFiles = Directory.GetFiles(sInDir, "*.*", System.IO.SearchOption.AllDirectories);
            int iDirLen = (sInDir[sInDir.Length - 1] == Path.DirectorySeparatorChar) ? sInDir.Length : sInDir.Length + 1;

            using (ZipFile zipFile = ZipFile.Create(sOutFile))
            {
                try
                {
                    foreach (string aFile in sFiles)
                    {
                        string sEntryName = aFile.Substring(iDirLen);
                        // Each file is committed separately, so an exception partway keeps the
                        // files already added. The exception is only logged, and callers still
                        // send the partial archive.
                        zipFile.BeginUpdate();
                        zipFile.Add(aFile, sEntryName);
                        zipFile.CommitUpdate();
                    }
                }
                catch (Exception ex)
                {
                    log.Warn("fail to compress directory " + ex.Message);
                }
            }
        }
        /// <summary>
        /// Builds the upload URL, loads the archive into memory and posts it asynchronously. Every
        /// caller in this class passes true for both withLog and inWifi.
        /// </summary>
        private void startSendCommands(string comments, bool withLog, bool inWifi, bool isCrashed)
        {
            // Parameters are appended with "&", so the base URI returned here must already carry a
            // query string.
            string urlWithData = mRestAPI.getLogUploadServerUri().ToString();
            byte[] dataBuffer = null;
            string logLevelInstr = string.Empty;
            // For example, a feedback upload with the default comment yields
            // "WinPC_feedback_<version>_desk_feedback".
            if (!isCrashed)
                logLevelInstr = STR_CLIENT_TYPE + "_feedback_" + VersionUtil.getSoftwareVersion() + "_" + comments; 
            else
                logLevelInstr = STR_CLIENT_TYPE + "_crash_" + VersionUtil.getSoftwareVersion() + "_" + comments;
            // Bruce clients send deviceId and SN; others send userId and account. Only comments,
            // account and display names are percent-encoded; ids are appended as they are.
            if(STR_CLIENT_TYPE == "Bruce")
            {
                urlWithData = urlWithData + "&comments=" + encodeQueryValue(logLevelInstr) + "&dataType=log" +
                    "&deviceType=" + mDeviceType +
                    "&deviceId=" + mRestAPI.getProvision().deviceId +
                    "&number=" + mRestAPI.getProvision().id +
                    "&SN=" + mRestAPI.GetGalvelioRoomSN() +
                    "&userDisplayName=" + encodeQueryValue(mRestAPI.getProvision().displayName) +
                    "&deviceDisplayName=" + encodeQueryValue(mRestAPI.getProvision().displayName);
            }
            else
            {
                urlWithData = urlWithData + "&comments=" + encodeQueryValue(logLevelInstr) + "&dataType=log" +
                    "&deviceType=" + mDeviceType+
                    "&userId=" + mRestAPI.getProvision().id +
                    "&number=" + mRestAPI.getProvision().id +
                    "&account=" + encodeQueryValue(mRestAPI.loginRequest.account) +
                    "&userDisplayName=" + encodeQueryValue(mRestAPI.getProvision().displayName) +
                    "&deviceDisplayName=" + encodeQueryValue(mRestAPI.getProvision().displayName);
            }
            if (withLog)
            {
                if (File.Exists(STR_LOG_UPLOAD_ZIP_PATH))
                {
                    try
                    {
                        using (FileStream fs = new FileStream(STR_LOG_UPLOAD_ZIP_PATH, FileMode.Open, FileAccess.Read))
                        {
                        // The cap is 300 MiB (314,572,800 bytes). The stream is closed before the
                        // staging folder is deleted because the open zip inside it would block the
                        // deletion. Pending dumps are deleted as well, so an oversized upload is
                        // abandoned rather than retried.
                        if((fs.Length) > 300L * 1024 * 1024)
                        {
                            fs.Close();
                            
                            if (Directory.Exists(STR_LOG_UPLOAD_FOLDER))
                            {
                                Directory.Delete(STR_LOG_UPLOAD_FOLDER, true);
                            }
                            List<string> unloadCrashfiles = getUnloadCrashfiles();
                            if (unloadCrashfiles != null)
                            {
                                foreach (string unloadFile in unloadCrashfiles)
                                {
                                    try
                                    {
                                        File.Delete(unloadFile);
                                    }
                                    catch (Exception e)
                                    {
                                        log.Warn("delete " + unloadFile + " failed: !!" + e);
                                    }
                                }
                            }
                            log.Warn("upload log failed: beyond max log size 300M.");
                            mCallbacks.onLogUploadResult(mCurLogType, false, -1);
                            return;
                        }
                        // The whole archive, up to the cap, is held in memory as the POST body.
                        dataBuffer = new byte[fs.Length];
                        fs.Read(dataBuffer, 0, dataBuffer.Length);
                        fs.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        log.Info("upload log exception:" + e);
                        mCallbacks.onLogUploadResult(mCurLogType, false, -1);
                        return;
                    }

                }
                else
                {
                    // withLog was requested but no archive exists, so failure is reported without
                    // sending anything.
                    mCallbacks.onLogUploadResult(mCurLogType, false, -1);
                    return;
                }

            }
            
            if (inWifi)
            {
                log.Info("<--log upload--> urlWithData:" + urlWithData);
                HttpPost httpPost = new HttpPost(ResourceHelper.CreateUri(urlWithData));
                httpPost.setData(dataBuffer);
                // The response is handled asynchronously by handleLogUploadResult, which also
                // handles a null response.
                HttpConnector.postExecute(httpPost, (httpResponse) => {
                    handleLogUploadResult(httpResponse); }, 120, null
                );
            }
        }
        private static string encodeQueryValue(string value)
        {
            // Null is sent as empty, and reserved characters are percent-encoded; for example, "a
            // b&c" becomes "a%20b%26c".
            return Uri.EscapeDataString(value ?? string.Empty);
        }
        private void handleLogUploadResult(HttpResponse httpResponse)
        {
            int retCode = -1; 
            int status = -1;
            // The staging folder and its zip are deleted whatever the outcome, so a failed upload
            // is not resent by updateLogServer.
            if (Directory.Exists(STR_LOG_UPLOAD_FOLDER))
            {
                Directory.Delete(STR_LOG_UPLOAD_FOLDER, true);
            }
            
            if (httpResponse == null)
            {
                log.Info("<--log upload--> httpResponse is null:");
                retCode = -1;
                status = -1;
            }
            else
            {
                if (!httpResponse.isSuccess())
                {
                    log.Info("<--log upload--> response is not success, code: " + httpResponse.Code);
                    retCode = -1;
                    status = httpResponse.Code;
                }
                else
                {
                    log.Info("<--log upload--> response is success ");
                    retCode = 0;
                    status = 200;
                    // On success each pending dump is renamed, for example "C:\d\log\app.dmp" to
                    // "C:\d\log\app_upload.dmp", so that the next getUnloadCrashfiles call deletes
                    // it instead of uploading it again.
                    List<string> unloadCrashfiles = getUnloadCrashfiles();
                    if (unloadCrashfiles != null)
                    {
                        foreach (string unloadFile in unloadCrashfiles)
                        {
                            {
                                string newFile = unloadFile;
                                String newFileName = unloadFile.Remove(newFile.LastIndexOf("."));
                                if (newFileName != null)
                                {
                                    newFileName = newFileName + unloadCrashfilePostFix;
                                    try
                                    {
                                        File.Move(newFile, newFileName);
                                    }
                                    catch (Exception e)
                                    {
                                        log.Error("copy " + unloadFile+ " exception: !!" + e);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Uploads started with fromConsole=true finish silently, with no result callback.
            if (!uploadFromNconsole)
            {
                mCallbacks.onLogUploadResult(mCurLogType, (retCode == 0), status);
            }
            uploadFromNconsole = false;
        }

        /// <summary>
        /// Copies only top-level files from source into target, overwriting existing copies; a file
        /// that fails to copy is logged and skipped, and the rest are still copied.
        /// </summary>
        public void CopyFiles(string source, string target)
        {
            try
            {
                if (!Directory.Exists(source))
                {
                    log.Error("source directory isn't existing!!!");
                    return;
                }

                if (!Directory.Exists(target))
                {
                    DirectoryInfo info = Directory.CreateDirectory(target);
                }

                String[] aFile = System.IO.Directory.GetFiles(source);
                if (aFile.Length == 0)
                {
                    return;
                }
                foreach (String aFileLoop in aFile)
                {
                    try
                    {
                        // The destination name is the text after the last backslash of the source
                        // path.
                        File.Copy(aFileLoop, target + "\\" + aFileLoop.Substring(aFileLoop.LastIndexOf("\\") + 1), true);
                    }
                    catch (Exception ex)
                    {
                        //log copy exception caused by the file being opened by log4net 
                        log.Error("copy "+ aFileLoop + " exception: !!"+ex);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("copy file exception: ", ex);
            }
        }

        public void uploadAudioEnhancement(string path, string comment)
        {
            // Queued on the handler like the other uploads; the result arrives only through the
            // callbacks.
            mHandler.postAction(() => { uploadAudioEnhancementAction(path, comment); });
        }

        private void uploadAudioEnhancementAction(string path, string comment)
        {
            mComments = comment;
            mAEDataPath = path;

            // A comment equal to the enum name "LOG_TYPE_AE_DIAGNOSIS" selects the diagnosis type;
            // any other comment selects the dumper type.
            mCurLogType = mComments == LogType.LOG_TYPE_AE_DIAGNOSIS.ToString() 
                ? LogType.LOG_TYPE_AE_DIAGNOSIS 
                : LogType.LOG_TYPE_AE_DUMPER;

            log.Info("uploadAudioEnhancementAction, comment: " + comment);
            try
            {
                if (!Directory.Exists(path))
                {
                    log.Warn("uploadAudioEnhancementAction, not existed path: " + path);
                    mCallbacks.onLogUploadResult(mCurLogType, false, -1);
                    return;
                }
                // The zip is placed inside the folder it compresses and named after the comment;
                // for example, "D:\ae" with comment "x" gives "D:\ae\x.zip". A stale copy is
                // deleted first so that CompressDirectory does not add it.
                string zipFile = path[path.Length-1] == Path.DirectorySeparatorChar ?
                    (path + comment) : 
                    (path + "\\" + comment);
                zipFile = zipFile + ".zip";
                if (File.Exists(zipFile))
                {
                    File.Delete(zipFile);
                }
                CompressDirectory(path, zipFile);
                startSendFile(comment, zipFile);
            }
            catch (Exception ex)
            {
                log.Info("uploadAudioEnhancementAction, e: " + ex);
                mCallbacks.onLogUploadResult(mCurLogType, false, -1);
            }
        }

        /// <summary>
        /// Sends the file synchronously in chunks of at most 40 MiB (41,943,040 bytes), each as its
        /// own request with the same query; a 100 MiB file goes out as 40, 40 and 20 MiB. A failed
        /// chunk reports failure, stops the loop and leaves the folder in place.
        /// </summary>
        private void startSendFile(string comments, string file)
        {
            if (File.Exists(file))
            {
                bool uploaded = false;
                try
                {
                    bool flag = true;
                    using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                    {
                    // Resets the progress counters that AeDataUploadLength reads for this file.
                    mAEDataToSendTotalLen = fs.Length;
                    mAEDataSendLen = 0;
                    long HTTPPostMaxLen = 40 * 1024 * 1024;
                    long sent = 0;
                    // A do-while loop, so an empty file still sends one zero-length request before
                    // the condition 0 < 0 ends the loop.
                    do
                    {
                        long dataToRead = (fs.Length - sent) > HTTPPostMaxLen ? HTTPPostMaxLen : (fs.Length - sent);
                        byte[] dataBuffer = new byte[dataToRead];
                        fs.Read(dataBuffer, 0, dataBuffer.Length);
                        HttpResponse httpResponse = startSendCommands(comments, dataBuffer);


                        if (httpResponse == null || !httpResponse.isSuccess())
                        {
                            mCallbacks.onLogUploadResult(mCurLogType, false, -1);
                            flag = false;
                            break;
                        }
                        sent += dataToRead;
                    } while (sent < mAEDataToSendTotalLen);
                    fs.Close();
                    }
                    // The source folder, zip included, is deleted only after every chunk succeeds.
                    // The success callback comes from AeDataUploadLength, not from here.
                    if (flag)
                    {
                        uploaded = true;
                        Directory.Delete(mAEDataPath, true);
                    }
                }
                catch (Exception e)
                {
                    log.Info("upload audio diagnosis exception:" + e);
                    // If the upload had already succeeded and only the folder deletion threw, no
                    // failure is reported on top of the success.
                    if (!uploaded)
                        mCallbacks.onLogUploadResult(mCurLogType, false, -1);
                }

            }
            else
            {
                mCallbacks.onLogUploadResult(mCurLogType, false, -1);
            }
        }

        /// <summary>
        /// Progress hook passed to sendExecute. It adds the reported byte count and reports a
        /// percentage; for example, 50 MiB sent of 100 MiB gives 50. Reaching the total also
        /// reports success with status 200.
        /// </summary>
        private void AeDataUploadLength(long length)
        {
            this.mAEDataSendLen += length;
            mCallbacks.onLogUploadProgress(mCurLogType, (int)(mAEDataSendLen * 100 / mAEDataToSendTotalLen));
            if (mAEDataSendLen >= mAEDataToSendTotalLen) { 
                mCallbacks.onLogUploadResult(mCurLogType, true, 200);
            }
        }

        /// <summary>
        /// Synchronous counterpart of the log POST: it always uses the "_feedback_" tag and
        /// dataType "audio data", and returns the response to the chunk loop.
        /// </summary>
        private HttpResponse startSendCommands(string comments, byte[] dataBuffer)
        {
            string urlWithData = mRestAPI.getLogUploadServerUri().ToString();
            string logLevelInstr = STR_CLIENT_TYPE + "_feedback_" + VersionUtil.getSoftwareVersion() + "_" + comments;
            if (STR_CLIENT_TYPE == "Bruce")
            {
                urlWithData = urlWithData + "&comments=" + encodeQueryValue(logLevelInstr) + "&dataType=audio data" +
                    "&deviceType=" + mDeviceType +
                    "&deviceId=" + mRestAPI.getProvision().deviceId +
                    "&number=" + mRestAPI.getProvision().id +
                    "&SN=" + mRestAPI.GetGalvelioRoomSN() +
                    "&userDisplayName=" + encodeQueryValue(mRestAPI.getProvision().displayName) +
                    "&deviceDisplayName=" + encodeQueryValue(mRestAPI.getProvision().displayName);
            }
            else
            {
                urlWithData = urlWithData + "&comments=" + encodeQueryValue(logLevelInstr) + "&dataType=audio data" +
                    "&deviceType=" + mDeviceType +
                    "&userId=" + mRestAPI.getProvision().id +
                    "&number=" + mRestAPI.getProvision().id +
                    "&account=" + encodeQueryValue(mRestAPI.loginRequest.account) +
                    "&userDisplayName=" + encodeQueryValue(mRestAPI.getProvision().displayName) +
                    "&deviceDisplayName=" + encodeQueryValue(mRestAPI.getProvision().displayName);
            }
            log.Info("<--audio diagnosis upload--> urlWithData:" + urlWithData);
            HttpPost httpPost = new HttpPost(ResourceHelper.CreateUri(urlWithData));
            httpPost.setData(dataBuffer);
            // Blocks until the request completes, with AeDataUploadLength receiving progress along
            // the way.
            return HttpConnector.sendExecute(httpPost, 120, AeDataUploadLength);
       }
    }
}
