/*
 * Runs a background loop, started by the constructor, that polls a command change feed and
 * rebuilds compositions on request. Each change whose id splits on underscores into exactly three
 * parts, the last being "RebuildImage", has its command document loaded. That document's prepress
 * value picks the rebuild class. The outcome is written back, with success meaning an empty Error.
 * RunThread is the stop flag, checked once per pass.
 */
using SelvaTro.DataBase;
using SelvaTro.Classes.Rebuid;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading;

namespace SelvaTro.Classes.CommandsDB
{
  internal class CommandsDB : IDisposable
  {
    /// <summary>
    /// The lock guards the flag shared between the worker thread and callers. Setting false ends
    /// the loop after the current pass and its sleep.
    /// </summary>
    public bool RunThread
    {
      get
      {
        bool runThread = true;
        lock (lockThread)
          runThread = this.runThread;
        return runThread;
      }
      set
      {
        lock (lockThread)
          runThread = value;
      }
    }
    /// <summary>
    /// Поток работы очереди заданий
    /// </summary>
    Thread mainThread;
    /// <summary>
    /// запуск остановка потока
    /// </summary>
    bool runThread = true;
    /// <summary>
    /// Объект синхронизации потока
    /// </summary>
    object lockThread = new object();
    public CommandsDB()
    {
      mainThread = new Thread(ThreadCommands);
      mainThread.Start();
    }
    /// <summary>
    /// Ends the worker with Abort, whatever RunThread holds.
    /// </summary>
    void IDisposable.Dispose()
    {
      if (mainThread != null)
      {
        mainThread.Abort();
        mainThread = null;
      }
    }
    void ThreadCommands()
    {
      // The start position is read once. After that it advances from the results.
      string seq = CouchDB.ReadCommandLastSeq(CouchDB.enumTypeConnection.Client);
      while (RunThread)
      {
        dynamic changes = JsonConvert.DeserializeObject(CouchDB.ReadCommandDocument(CouchDB.enumTypeConnection.Client, 1, seq));
        // A null response or missing results list means no work this pass.
        if (changes?.results?.Count > 0)
        {
          for (int i = 0; i < changes.results.Count; i++)
          {
            string commandID = changes.results[i].id;
            string[] idParts = commandID.Split('_');
            // Seq advances for every result, so ids that don't match are passed over, not retried.
            seq = changes.results[i].seq;
            if (idParts.Count() == 3)
            {
              if (idParts[2] == "RebuildImage")
              {
                dynamic command = JsonConvert.DeserializeObject(CouchDB.Get_Couch_content(CouchDB.enumTypeConnection.Client, CouchDB.enumTypeDB.commands, commandID));
                // Defaults to 1, but a failed parse sets 0. Either way the first rebuild class
                // runs; only "2" selects RebuidComposition2.
                int prepress = 1;
                if (command.prepress != null)
                  Int32.TryParse((string)command.prepress, out prepress);

                if (prepress == 2)
                {
                  using (RebuidComposition2 rebuild = new RebuidComposition2((string)command.job_name))
                  {
                    CouchDB.WriteCommandDocument(CouchDB.enumTypeConnection.Server, (string)command.job_name, 2, rebuild.Error == "");
                    LogFiles.SaveLogFile(String.Format("Rebuild composition: {0}", rebuild.Error), (int)Constants.eLogType.info);
                  }
                }
                else
                {
                  using (RebuidComposition rebuild = new RebuidComposition((string)command.job_name))
                  {
                    CouchDB.WriteCommandDocument(CouchDB.enumTypeConnection.Server, (string)command.job_name, 1, rebuild.Error == "");
                    LogFiles.SaveLogFile(String.Format("Rebuild composition: {0}", rebuild.Error), (int)Constants.eLogType.info);
                  }
                }
              }
            }
          }
        }
        Thread.Sleep(1000);
      }
    }
  }
}
