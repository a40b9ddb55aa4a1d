using System;
using System.Collections.Generic;

namespace ValneVio.SystemUtils.Log
{
    /// <summary>
    /// Простейший лог
    /// </summary>
    public class SimpleLog
    {
        /// <summary>
        /// Grows without limit in memory; entries keep insertion order and are never removed here.
        /// </summary>
        private List<LogMessage> messages = new List<LogMessage>();

        /// <summary>
        /// Добавить информационное сообщение
        /// </summary>
        /// <param name="msg">Текст сообщения</param>
        public void Info(String msg)
        {
            messages.Add(new LogMessage() { Msg = msg, MsgType = LogMessage.MessageType.Info });
        }

        /// <summary>
        /// Добавить сообщение об ошибке
        /// </summary>
        /// <param name="msg">Текст сообщения</param>
        public void Error(String msg)
        {
            messages.Add(new LogMessage() { Msg = msg, MsgType = LogMessage.MessageType.Error });
        }

        /// <summary>
        /// Все сообщения лога
        /// </summary>
        public List<LogMessage> Messages
        {
            // Replaces the list outright; a null value makes Info, Error and ToString throw.
            set
            {
                messages = value;
            }
            get
            {
                return messages;
            }
        }

        /// <summary>
        /// Преобразование в строку
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // One line per message, each ending with the environment's newline; an empty log gives
            // an empty string.
            foreach(LogMessage mes in messages)
            {
                sb.AppendLine(mes.ToString());
            }
            return sb.ToString();
        }
    }
}
