/*
 * Gives the whole process one shared locator that builds each view model on first request and
 * hands back the cached instance afterwards. Instance and CallSessionVM create their objects under
 * a double-checked lock on obj. The other getters create theirs with a plain null test. Every
 * property has a setter that replaces the cached object, so a later get returns whatever was
 * assigned. DataMgr does not construct anything; it stores what DataManager.GetInstance returns.
 */
using FenmeVex.ViewModel;

namespace FenmeVex.Locator
{
    public class ViewModelLocator
    {
        /// <summary>
        /// The only lock object in the class, shared by the Instance getter and the CallSessionVM
        /// getter.
        /// </summary>
        private static volatile object obj = new object();
        private static  ViewModelLocator sInstance = null;
        CallSessionViewModel mCallSessionViewModel;
        ContentOnlyViewModel mContentRecvViewModel;
        AboutViewModle mAboutViewModle;
        LoginViewModel mLoginViewModel;
        MediaFileShareViewModel mMediaFileVM;
        DataManager mDataMgr;

        public static ViewModelLocator Instance {
            get 
            {
                // The outer null test skips locking once the locator exists. The inner test, made
                // while holding the lock, stops two threads that both saw null from each creating
                // a locator.
                if (sInstance == null)
                {
                    lock (obj)
                    {
                        if (sInstance == null)
                        {
                            sInstance = new ViewModelLocator();
                        }
                    }
                }
                return sInstance;
            }
        }

        /// <summary>
        /// Private, so code outside the class can get a locator only through Instance.
        /// </summary>
        private ViewModelLocator()
        {

        }

        public CallSessionViewModel CallSessionVM
        {
            get 
            {
                // Uses the same double-checked pattern and the same lock as Instance, so
                // concurrent first reads end up with one CallSessionViewModel.
                if (mCallSessionViewModel == null)
                {
                    lock (obj)
                    {
                        if (mCallSessionViewModel == null)
                        {
                            mCallSessionViewModel = new CallSessionViewModel();
                        }
                    }
                }
                return mCallSessionViewModel; 
            }
            // Assigning null here makes the next get build a fresh CallSessionViewModel.
            set { mCallSessionViewModel = value; }
        }

        /// <summary>
        /// 纯辅流显示模式VM
        /// </summary>
        public ContentOnlyViewModel ContentRecvVM
        {
            get 
            {
                if (mContentRecvViewModel == null)
                {
                    mContentRecvViewModel = new ContentOnlyViewModel();
                }
                return mContentRecvViewModel; 
            }
            set { mContentRecvViewModel = value; }
        }

        public AboutViewModle AboutVM
        {
            get
            {
                if (mAboutViewModle== null)
                {
                    mAboutViewModle = new AboutViewModle();
                }
                return mAboutViewModle;
            }
            set { mAboutViewModle = value; }
        }

        public LoginViewModel LoginVM
        {
            get 
            {
                if (mLoginViewModel == null)
                {
                    mLoginViewModel = new LoginViewModel();
                }
                return mLoginViewModel; 
            }
            set { mLoginViewModel = value; }
        }

        public MediaFileShareViewModel MediaFileVM
        {
            get 
            {
                if (mMediaFileVM == null)
                {
                    mMediaFileVM = new MediaFileShareViewModel();
                }
                return mMediaFileVM;
            }
            set { mMediaFileVM = value; }
        }

        public DataManager DataMgr
        {
            get
            {
                if (mDataMgr == null)
                {
                    // Called only while the cached field is null. After that, the first result is
                    // returned unless the setter replaces it.
                    mDataMgr = DataManager.GetInstance();
                }
                return mDataMgr;
            }
            set { mDataMgr = value; }
        }
    }
}
