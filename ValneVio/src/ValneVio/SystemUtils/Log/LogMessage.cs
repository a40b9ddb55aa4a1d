using System;

namespace ValneVio.SystemUtils.Log
{
    /// <summary>
    /// Сообщение лога
    /// </summary>
    public class LogMessage
    {
        /// <summary>
        /// Тип сообщения
        /// </summary>
        public enum MessageType
        {
            Info,
            Error
        }

        /// <summary>
        /// Text is stored as given; null prints as the type alone.
        /// </summary>
        private String msg;
        private MessageType msgType;

        /// <summary>
        /// Тип сообщения
        /// </summary>
        public MessageType MsgType
        {
            set
            {
                msgType = value;
            }
            get
            {
                return msgType;
            }
        }

        /// <summary>
        /// Текст сообщения
        /// </summary>
        public String Msg
        {
            set
            {
                msg = value;
            }
            get
            {
                return msg;
            }
        }

        /// <summary>
        /// Преобразование в строку
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            // Format is type name, space, text, for example "Error disk full".
            return msgType.ToString() + " " + msg;
        }
    }
}
