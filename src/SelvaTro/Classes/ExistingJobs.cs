using SelvaTro.DataBase;
using SelvaTro.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvaTro.Classes
{
    /// <summary>
    /// This class is for offloading slices
    /// </summary>
    internal class ExistingJobs
    {
        private List<Job4Display> jobs = new List<Job4Display>();

        public ExistingJobs()
        {
            jobs.Clear();
        }
        /// <summary>
        /// This function reads the sliced jobs view from Couch
        /// and adds each job (JobID and JobName) to the list of jobs.
        /// </summary>
        public void FillJobs()
        {
            List<string> lst_IP = new List<string>() { ConfigFile.ClientIPAddress };
            if (ConfigFile.ClientIPAddress != "127.0.0.1" && ConfigFile.ClientIPAddress_Local == "127.0.0.1") lst_IP.Add("127.0.0.1");  // to get all jobs into local

            dynamic jObject = JsonConvert.DeserializeObject(CouchDB.GetJson_View(CouchDB.enumTypeConnection.Server, CouchDB.enumTypeDB.SlicedJobs, "Jobs", lst_IP));
            string jobID = "";
            string jobName = "";
            int i = 0;
            while (i < jObject.rows.Count)
            {
                jobID = jObject.rows[i].value.JobID;
                jobName = jObject.rows[i].value.JobName;
                Add(jobID, jobName);
                ++i;
            }
        }
        /// <summary>
        /// Get all jobs from String list
        /// </summary>
        /// <param name="_jobs"></param>
        /// <returns></returns>
        public bool Add(string[] _jobs)
        {
            bool ret = true;
            jobs.Clear();
            for (int i = 0; i < _jobs.Length; i++)
            {
                if (!Add(_jobs[i], "")) ret = false;
            }
            return ret;
        }
        /// <summary>
        /// Add new job
        /// </summary>
        /// <param name="_jobID"></param>
        /// <returns></returns>
        public bool Add(string _jobID, string _jobName, string _sheetNumber = "1", string _side="Front")
        {
            bool ret = true;
            Job4Display job4D = new Job4Display(_jobID);
            bool isThere = jobs.Exists(el => el.FullName == _jobID);
            if (!isThere) {
                job4D.SheetNumber = _sheetNumber;
                job4D.Side = _side;
                job4D.JobName = _jobName;
                jobs.Add(job4D);
            }
            return ret;
        }
        /// <summary>
        /// To get all jobs.
        /// </summary>
        /// <returns></returns>
        public List<Job4Display> GetJobs()
        {
            return jobs;
        }
        /// <summary>
        /// Get list of configs form list of jobs
        /// </summary>
        /// <returns></returns>
        public List<string> GetConfigs()
        {
            List<string> lstRet = new List<string>();
            foreach (Job4Display j4d in jobs)
            {
                bool isThere = lstRet.Exists(el => el == j4d.ConfigName);
                if (!isThere) lstRet.Add(j4d.ConfigName);
            }
            return lstRet;
        }
        /// <summary>
        /// get all jobs or jobs from a config
        /// </summary>
        /// <returns></returns>
        public List<Job4Display> GetJobNames(string configName = "")
        {
            if (configName == "")
                return jobs;
            else
                return jobs.Where(el => el.ConfigName == configName).ToList();
        }

    }
}
