/*
 * Collects message payloads as log entries and writes them to a text file on demand. The
 * constructor subscribes to every message type. Receive keeps at most one message per clock second
 * and AddError formats each entry. Log writes them all to a new file under Logs, named from the
 * current time.
 */
using MessageMachine;
using System;
using System.Collections.Generic;
using System.IO;


namespace Grodspelet.Controllers
{
    internal class Logger : ISubscriber
    {
        public Logger()
        {
            MessagePasser.Subscribe((int)Msgs.ANY, this);
        }

        List<string> logs = new List<string>();

        /// <summary>
        /// Only the Second field of the clock is compared. The value is updated even when a message
        /// is dropped for a null sender or payload, so such a message uses up that second.
        /// </summary>
        int secondOfLastLog = -1;

        public void Log()
        {
            if (!Directory.Exists("Logs"))
                Directory.CreateDirectory("Logs");

            // Colons and slashes in the date string are replaced so it can be part of a file name.
            StreamWriter sw = File.CreateText("Logs\\Log " + DateTime.Now.ToString().Replace(':', ',').Replace('/', '-') + ".log");

            sw.WriteLine("------Log start------");
            sw.WriteLine(logs.Count + " logs");
            for (int i = 0; i < logs.Count; i++ )
                sw.WriteLine("---LOG #" + (i +1) + "\r\n" + logs[i]);
            sw.WriteLine("------Log end------");

            sw.Close();
        }


        public void AddError(string user, string msg)
        {
            // Entries are never removed, so each Log call writes every entry collected so far.
            logs.Add("---" + user + "\r\n" + msg);
        }

        #region ISubscriber Members

        public void Receive(Message msg)
        {
            if (secondOfLastLog != DateTime.Now.Second)
            {
                secondOfLastLog = DateTime.Now.Second;
                if (msg.sender != null && msg.extraInfo != null)
                    AddError(msg.sender.ToString(), msg.extraInfo.ToString());
            }
        }

        #endregion
    }
}
