/*
 * Finds the sliced jobs queued for this client in CouchDB and converts them one at a time on the
 * calling thread, all from inside the constructor. GetExistedJobs keeps only jobs whose log status
 * is EndServer and sorts them into document jobs and preview jobs. Every document job is handled
 * before any preview job. After each job the database is compacted. A job is removed from
 * SlicedJobs only when its conversion step returns true, or when a preview job has expired;
 * otherwise it stays for a later run.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SelvaTro.DataBase;

namespace SelvaTro.Classes
{
    class ConvertJobs
    {
        #region Variable
        /// <summary>
        /// Invoked only by ThreadConvertJob, with _type 0 before a document conversion and 1 after
        /// it, passing the job name as the message.
        /// </summary>
        public delegate void ShowAddProgress(int _type, string _message);
        private ShowAddProgress AddProgress;
        #endregion End Variable

        #region Construct
        /// <summary>
        /// Blocks until every listed job is processed. A null callback makes ThreadConvertJob
        /// throw, and that exception is caught and logged there.
        /// </summary>
        public ConvertJobs(ShowAddProgress _addProgress)
        {
            AddProgress = _addProgress;

            #region Local
            JobsList JobsData = GetExistedJobs();
            for (int i = 0; i < JobsData.TypeDocument.Count; i++)
            {
                LogFiles.SaveLogFile("start convert doc " + JobsData.TypeDocument[i], (int)Constants.eLogType.message);
                StartThread_ConvertJob(JobsData.TypeDocument[i]);
                LogFiles.SaveLogFile("end convert doc " + JobsData.TypeDocument[i], (int)Constants.eLogType.message);
                // Compaction runs after every single job, not once at the end.
                SelvaTro.DataBase.CouchDB.Compact_Couch();
            }
            for (int i = 0; i < JobsData.TypePDF4Preview.Count; i++)
            {
                LogFiles.SaveLogFile("start convert preview " + JobsData.TypePDF4Preview[i], (int)Constants.eLogType.message);
                StartThread_PDF4Preview(JobsData.TypePDF4Preview[i]);
                LogFiles.SaveLogFile("end convert preview" + JobsData.TypePDF4Preview[i], (int)Constants.eLogType.message);
                SelvaTro.DataBase.CouchDB.Compact_Couch();
            }

            #endregion Local
        }
        #endregion End Construct

        #region Methods

        private JobsList GetExistedJobs()
        {
            JobsList jobslist = new JobsList();
            try
            {
                List<string> key = new List<string> { ConfigFile.ClientIPAddress };
                if ((ConfigFile.ClientIPAddress != "127.0.0.1") && (ConfigFile.ClientIPAddress_Local == "127.0.0.1"))
                    key.Add("127.0.0.1");
                dynamic Data = JsonConvert.DeserializeObject(SelvaTro.DataBase.CouchDB.GetJson_View(CouchDB.enumTypeConnection.Server, CouchDB.enumTypeDB.SlicedJobs, "Jobs", key));
                for (int i = 0; i < (int)Data["rows"].Count; i++)
                {
                    // Rows without a LogID are skipped, because the status lives in the "Logs"
                    // view under that id.
                    string JobId = Data["rows"][i].value.LogID;
                    if ((JobId != null) && (JobId.Length > 0))
                    {
                        dynamic JobData = JsonConvert.DeserializeObject(SelvaTro.DataBase.CouchDB.GetJson_View(CouchDB.enumTypeConnection.Server, CouchDB.enumTypeDB.SlicedJobs, "Logs", new List<string> { JobId }));
                        if (JobData["rows"].Count > 0)
                        {
                            // Only the first log row is checked.
                            if (JobData["rows"][0].value["status"] == Classes.EnumStatus.Job.EndServer)
                            {
                                // TypeDoc must equal the lowercased enum name. A missing or
                                // different TypeDoc sends the job to the document list.
                                if ((Data["rows"][i].value.TypeDoc != null) && ((string)Data["rows"][i].value.TypeDoc == Classes.EnumStatus.Job.TypeDoc.PDF4Preview.ToString().ToLower()))
                                    jobslist.TypePDF4Preview.Add((string)Data["rows"][i].value.JobID);
                                else
                                    jobslist.TypeDocument.Add((string)Data["rows"][i].value.JobID);
                            }                                
                        }
                    }
                }
            }
            catch (Exception ex) { LogFiles.SaveLogFile(string.Format("faild getting existing job {0}", ex.Message), (int)Constants.eLogType.failed); }
            // The 500 ms pause happens on both the success path and the failure path.
            System.Threading.Thread.Sleep(500);
            return jobslist;
        }

        #region Convert Preview

        /// <summary>
        /// When InsertPreview succeeds, the second insert runs, the job is marked EndClient and
        /// then deleted. When it fails, the job is deleted only if TimeExpire returns 0; any other
        /// value leaves the job queued.
        /// </summary>
        private void StartThread_PDF4Preview(string _jobName)
        {
            ConvertPDF4Preview cpdf4p = new ConvertPDF4Preview(_jobName);
            if (cpdf4p.InsertPreview())
            {
                cpdf4p.InsertPreview2();
                cpdf4p.ChangeJobLogStatusFromServer(Classes.EnumStatus.Job.EndClient, "");
                SelvaTro.DataBase.CouchDB.DeleteJob(CouchDB.enumTypeConnection.Server, CouchDB.enumTypeDB.SlicedJobs, _jobName, false);
            }
            else
            {                
                if (cpdf4p.TimeExpire() == 0)
                {
                    cpdf4p.ChangeJobLogStatusFromServer(Classes.EnumStatus.Job.EndError, "Expire time for waiting a matching job!");
                    SelvaTro.DataBase.CouchDB.DeleteJob(CouchDB.enumTypeConnection.Server, CouchDB.enumTypeDB.SlicedJobs, _jobName, false);
                }               
            }
        }
        #endregion End Convert Preview

        #region Convert Job

        /// <summary>
        /// Holds a snapshot of ConfigFile layout settings taken per job, so each conversion uses
        /// the values read at its start.
        /// </summary>
        struct stThreadParam
        {
            public string JobName;
            public int Keys;
            public double KeyWidth;
            public double PrintHeight;
            public double PrintStart;
            public double CutOffBottom;
            public string PrepressLayout;
        }

        private void StartThread_ConvertJob(string _jobName)
        {
            stThreadParam Param = new stThreadParam();
            Param.JobName = _jobName;
            Param.Keys = ConfigFile.KeysNumber;
            Param.KeyWidth = ConfigFile.KeyWidth;
            Param.PrintHeight = ConfigFile.PrintHeight; 
            Param.PrintStart = ConfigFile.StartPrintBottom;
            Param.PrepressLayout = ConfigFile.PrepressLayout;
            Param.CutOffBottom = ConfigFile.CutOffPaperBottom;
            ThreadConvertJob(Param);
        }

        /// <summary>
        /// The object parameter is unboxed, so anything other than stThreadParam throws and the
        /// exception is logged. On any exception, Dispose and the end-progress call are skipped.
        /// </summary>
        private void ThreadConvertJob(object data)
        {
            try
            {
                stThreadParam Param = (stThreadParam)data;
                AddProgress.Invoke(0, Param.JobName);
                // The ConvertJob argument order is PrintStart, CutOffBottom, then PrintHeight,
                // which differs from the order of the struct fields.
                ConvertJob CJ = new ConvertJob(Param.JobName, Param.Keys, Param.KeyWidth, Param.PrintStart, Param.CutOffBottom, Param.PrintHeight, Param.PrepressLayout);
                CJ.InsertJobInCouch();

                // The status change and the deletion both depend on this result. A false result
                // keeps the job in SlicedJobs.
                if (CJ.InsertDeletePDF4Preview())
                {                    
                    CJ.ChangeJobLogStatusFromServer();
                    SelvaTro.DataBase.CouchDB.DeleteJob(CouchDB.enumTypeConnection.Server, CouchDB.enumTypeDB.SlicedJobs, Param.JobName, false);                   
                }
                
                CJ.Dispose();
                AddProgress.Invoke(1, Param.JobName);
                
            }
            catch (Exception ex) { LogFiles.SaveLogFile(String.Format("Failed convert job {0}", ex.Message), (int)Constants.eLogType.failed); }
        }
        #endregion End Convert Job
        #endregion End Methods
    }
}
