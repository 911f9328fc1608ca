/*
 * Loads a sliced job's preview data, either by deserializing its document from the server
 * sliced-jobs database or by building it from a PPF. It then records the preview file path in a
 * client database, checks whether the job's waiting time has passed, or updates its log status.
 * All of these methods share the pdf4doc set in the constructor.
 */
using SelvaTro.Models.FromServer;
using Newtonsoft.Json;
using System;

namespace SelvaTro.Classes
{
    internal class ConvertPDF4Preview
    {
        /// <summary>
        /// Stays null if construction failed; the insert methods then return false,
        /// ChangeJobLogStatusFromServer does nothing and TimeExpire returns -2.
        /// </summary>
        private PDF4Preview pdf4doc;

        /// <summary>
        /// This class fill PDF4Preview
        /// </summary>
        /// <param name="_jobName">Job Name, JT creation</param>
        public ConvertPDF4Preview(string _jobName)
        {
            // Read or parse errors are swallowed, leaving pdf4doc null.
            try
            {
                string content = DataBase.CouchDB.Get_Couch_content(DataBase.CouchDB.enumTypeConnection.Server, DataBase.CouchDB.enumTypeDB.SlicedJobs, _jobName);
                pdf4doc = JsonConvert.DeserializeObject<PDF4Preview>(content);
            }
            catch
            {
            }
        }
        public ConvertPDF4Preview(PPF _ppf)
        {
            try
            {
                pdf4doc = new PDF4Preview(_ppf);
            }
            catch
            {
            }
        }

        public bool InsertPreview()
        {
            if (pdf4doc == null) return false;

            // The key joins the sheet number as an integer and the lowercased side, e.g. sheet "2"
            // with side "Back" gives "2_back".
            string side = $"{pdf4doc.SheetNumber.ToInt()}_{pdf4doc.Side.ToLower()}";
            string filepath = pdf4doc.FilePath;
            // Only a return value of 0 from the update counts as success; any other value gives
            // false.
            if (DataBase.CouchDB.UPDATE_PDF4Preview_Couch(DataBase.CouchDB.enumTypeConnection.Client, DataBase.CouchDB.enumTypeDB.finalJob, pdf4doc.JobName, side, filepath) == 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Same as InsertPreview but writes to the final2Sheet database.
        /// </summary>
        public bool InsertPreview2()
        {
            if (pdf4doc == null) return false;

            string side = $"{pdf4doc.SheetNumber.ToInt()}_{pdf4doc.Side.ToLower()}";
            string filepath = pdf4doc.FilePath;
            if (DataBase.CouchDB.UPDATE_PDF4Preview_Couch(DataBase.CouchDB.enumTypeConnection.Client, DataBase.CouchDB.enumTypeDB.final2Sheet, pdf4doc.JobName, side, filepath) == 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// To check whether the waiting time for the job has passed since it was sliced
        /// </summary>
        /// <returns>0 if the waiting time has passed, -1 if not yet. In failure, -2 </returns>
        public double TimeExpire()
        {
            double ret = -10;
            try
            {
                // Date is read by position: 0–3 year, 4–5 month, 6–7 day, 9–10 hour, 11–12 minute,
                // 13–14 second; a short or invalid string ends in the catch and gives -2.
                int iY = pdf4doc.Date.Substring(0, 4).ToInt();
                int iM = pdf4doc.Date.Substring(4, 2).ToInt();
                int iD = pdf4doc.Date.Substring(6, 2).ToInt();
                int iHH = pdf4doc.Date.Substring(9, 2).ToInt();
                int iMM = pdf4doc.Date.Substring(11, 2).ToInt();
                int iSS = pdf4doc.Date.Substring(13, 2).ToInt();
                DateTime dCreation = new DateTime(iY, iM, iD, iHH, iMM, iSS);
                TimeSpan tS = DateTime.Now - dCreation;
                // WaitingTime4JobName is compared in hours against local time, e.g. a job sliced
                // 30 hours ago with a waiting time of 24 gives 0.
                if (tS.TotalHours >= pdf4doc.WaitingTime4JobName)
                {
                    ret = 0;
                }
                else
                {
                    ret = -1;
                }
            }
            catch
            {
                ret = -2;
            }
            return ret;
        }
        public void ChangeJobLogStatusFromServer(string _status, string _error)
        {
            if (pdf4doc == null) return;

            DataBase.CouchDB.UPDATE_Couch_ServerStatus(pdf4doc.LogID, DataBase.CouchDB.enumTypeDB.SlicedJobs, "", _status, _error);
        }
    }
}
