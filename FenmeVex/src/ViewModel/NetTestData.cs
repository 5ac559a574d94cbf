/*
 * Holds network bandwidth test state that is shared through a lazily created single instance. The
 * state covers whether the test finished, the SDK result and exception objects, the receive and
 * send result lists, a result counter and the current server route. Only the two list setters
 * raise change notifications. The other properties are plain storage, so bound views are not told
 * when they change.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using log4net;
using FenmeVex.View.Utils;
using System.Collections.ObjectModel;
using WinXYSDK;

namespace FenmeVex.ViewModel
{
    class NetTestData : ObservableObject
    {
        private static log4net.ILog log = log4net.LogManager.GetLogger(typeof(NetTestData).Name);

        /// <summary>
        /// Created on the first GetInstance call; the constructor stays public, so separate
        /// instances can still be made.
        /// </summary>
        private static NetTestData mInstance = null;
        private bool mNetTestCompleted = false;
        private BwTestResultManaged mNetTestResult = new BwTestResultManaged();
        private BwTestExceptionManaged mNetTestException = new BwTestExceptionManaged();
        private ObservableCollection<NetTestResult> mNetTestRecvList = new ObservableCollection<NetTestResult>();
        private ObservableCollection<NetTestResult> mNetTestSendList = new ObservableCollection<NetTestResult>();
        /// <summary>
        /// A public field rather than a property, so assigning it never notifies bindings.
        /// </summary>
        public int NetTestResultCount = 0;

        private string mCurrentServerRoute = "";

        public NetTestData()
        {
        }

        public static NetTestData GetInstance()
        {
            if (mInstance == null)
            {
                mInstance = new NetTestData();
            }
            return mInstance;
        }
        
        public bool NetTestCompleted
        {
            get 
            {
                return mNetTestCompleted;
            }
            set
            {
                mNetTestCompleted = value;
            }
        }

        public BwTestResultManaged NetTestResult
        {
            get 
            {
                return mNetTestResult;
            }
            set
            {
                mNetTestResult = value;
            }
        }

        public BwTestExceptionManaged NetTestException
        {
            get
            {
                return mNetTestException;
            }
            set
            {
                mNetTestException = value;
            }
        }

        public ObservableCollection<NetTestResult> NetTestRecvList
        {
            get
            {
                return mNetTestRecvList;
            }
            // Replacing the list notifies here; items added to the existing collection are
            // reported by ObservableCollection itself.
            set
            {
                mNetTestRecvList = value;
                RaisePropertyChanged("NetTestRecvList");
            }
        }

        public ObservableCollection<NetTestResult> NetTestSendList
        {
            get
            {
                return mNetTestSendList;
            }
            set
            {
                mNetTestSendList = value;
                RaisePropertyChanged("NetTestSendList");
            }
        }

        public string CurrentServerRoute
        {
            get
            {
                return mCurrentServerRoute;
            }
            set
            {
                mCurrentServerRoute = value;
            }
        }
    }
}
