/*
 * Converts objects to and from JSON with two serializers: Json.NET in toJson and toObject, and
 * DataContractJsonSerializer, which follows data contract attributes, in toJson2 and toObject2.
 * toObject, toJson2 and toObject2 log failures at debug level and return null or an empty string
 * instead of throwing; toJson lets exceptions propagate.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using log4net;

namespace VellaLix.Utils.Common
{
    public class JsonUtil
    {
        private static readonly ILog mLogger = LogManager.GetLogger("JsonUtil");

        public static String toJson(Object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static Object toObject(String text, Type type)
        {
            try
            {
                // Null JSON values are skipped, so the matching members keep the defaults the type
                // gives them.
                return JsonConvert.DeserializeObject(text, type, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
            }
            catch (Exception ex)
            {
                mLogger.Debug(ex.StackTrace);
                return null;
            }
        }

        public static String toJson2(Object obj)
        {
            String ret = "";
            try
            {
                // A null obj throws here and the method returns an empty string.
                DataContractJsonSerializer ser = new DataContractJsonSerializer(obj.GetType());
                using (MemoryStream ms = new MemoryStream()) {
                    ser.WriteObject(ms, obj);
                    ret = Encoding.UTF8.GetString(ms.ToArray());
                }
            }
            catch (Exception ex)
            {
                mLogger.Debug(ex.StackTrace);
            }
            return ret;
        }

        public static Object toObject2(String text, Type type)
        {
            Object ret = null;
            try
            {
                DataContractJsonSerializer ser = new DataContractJsonSerializer(type);
                // The text is decoded as UTF-8; null text throws and the method returns null.
                using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(text)))
                {
                    ret = ser.ReadObject(ms);
                }
            }
            catch (Exception ex)
            {
                mLogger.Debug(ex.StackTrace);
            }
            return ret;
        }
    }
}
