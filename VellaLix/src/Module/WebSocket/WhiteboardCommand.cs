/*
 * Parses whiteboard command JSON through JsonUtil.toObject. One helper reads just the type field
 * to classify a command, and the other deserializes the full start/stop payload.
 */
using System;
using System.Runtime.Serialization;

namespace VellaLix.Module.WebSocket
{
    /// <summary>
    /// A contract holding only type, so the type of any command JSON can be read regardless of its
    /// other fields.
    /// </summary>
    [DataContract]
    public class CommandTypeMetaData
    {
        [DataMember(IsRequired = false)]
        public int type { get; set; }
    }

    public class WhiteboardJsonDataHelper
    {
        /// <summary>
        /// Returns UNKNOWN when deserialization yields null, yields another type, or gives a type
        /// number with no matching WhiteboardCommandType member; otherwise returns that member.
        /// </summary>
        public static WhiteboardCommandType ParseCommandType(string jsonStr)
        {
            WhiteboardCommandType command_type = WhiteboardCommandType.UNKNOWN;
            object obj  = VellaLix.Utils.Common.JsonUtil.toObject(jsonStr, typeof(CommandTypeMetaData));
            if (obj != null)
            {
                CommandTypeMetaData command = obj as CommandTypeMetaData;
                 if ((command != null) && Enum.IsDefined(typeof(WhiteboardCommandType), command.type))
                 {
                     command_type = (WhiteboardCommandType)Enum.ToObject(typeof(WhiteboardCommandType), command.type);
                 }
            }

            return command_type;
        }


        /// <summary>
        /// Returns null when conversion fails or yields another type, so callers must check for
        /// null before calling IsStart or GetSize.
        /// </summary>
        public static StartOrStopData ConverterToStartOrStopData(string jsonStr)
        {
            StartOrStopData stop_start_command =null;
            object obj = VellaLix.Utils.Common.JsonUtil.toObject(jsonStr, typeof(StartOrStopData));
            if (obj != null)
            {
               stop_start_command = obj as StartOrStopData;
            }

            return stop_start_command;
        }

    }
}
