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
      string seq = CouchDB.ReadCommandLastSeq(CouchDB.enumTypeConnection.Client);
      while (RunThread)
      {
        dynamic sscommands = JsonConvert.DeserializeObject(CouchDB.ReadCommandDocument(CouchDB.enumTypeConnection.Client, 1, seq));        
        if (sscommands?.results?.Count > 0)
        {
          for (int i = 0; i < sscommands.results.Count; i++)
          {
            string IDjob = sscommands.results[i].id;
            string[] sIDjob = IDjob.Split('_');
            seq = sscommands.results[i].seq;
            if (sIDjob.Count() == 3)
            {
              if (sIDjob[2] == "RebuildImage")
              {
                dynamic ssjob = JsonConvert.DeserializeObject(CouchDB.Get_Couch_content(CouchDB.enumTypeConnection.Client, CouchDB.enumTypeDB.commands, IDjob));
                int iPrepress = 1;
                if (ssjob.prepress != null)
                  Int32.TryParse((string)ssjob.prepress, out iPrepress);

                if (iPrepress == 2)
                {
                  using (RebuidComposition2 rebuid = new RebuidComposition2((string)ssjob.job_name))
                  {
                    CouchDB.WriteCommandDocument(CouchDB.enumTypeConnection.Server, (string)ssjob.job_name, 2, rebuid.Error == "");
                    LogFiles.SaveLogFile(String.Format("Rebuild composition: {0}", rebuid.Error), (int)Constants.eLogType.info);
                  }
                }
                else
                {
                  using (RebuidComposition rebuid = new RebuidComposition((string)ssjob.job_name))
                  {
                    CouchDB.WriteCommandDocument(CouchDB.enumTypeConnection.Server, (string)ssjob.job_name	, 1, rebuid.Error == "");
                    LogFiles.SaveLogFile(String.Format("Rebuild composition: {0}", rebuid.Error), (int)Constants.eLogType.info);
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
