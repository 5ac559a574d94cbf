/*
 * Forwards a log line to the log4net logger named by tag, mapping level 3 to Debug, 2 to Info, 1
 * to Warn and 0 to Error; any other level is dropped.
 */
using log4net;

namespace VellaLix.Utils.Common
{
    public class SdkLog
    {
        public static void log(int level, string tag, string text) {
	
		    ILog logger = LogManager.GetLogger(tag);
		
		    switch(level)
		    {
			    case 3:
				    logger.Debug(text);
				    break;
			    case 2:
				    logger.Info(text);	
				    break;
			    case 1:
				    logger.Warn(text);
				    break;
			    case 0:
				    logger.Error(text);
				    break;
			    default:
				    break;
		    }
	    }
    }

}
