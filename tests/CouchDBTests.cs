using Newtonsoft.Json.Linq;
using SelvaTro.DataBase;
using Xunit;

namespace SelvaTro.Tests
{
    public class CouchDBTests
    {
        public CouchDBTests()
        {
            TestSetup.ResetConfig();
            CouchDB.CheckInsert_Design();
        }

        [Fact]
        public void ImageUploadWithoutADocumentFails()
        {
            string job = SlicedJob.NewName();
            byte[] png = SlicedJob.Png(0, 0);

            Assert.Equal(-2, CouchDB.PNG_Couch(CouchDB.enumTypeConnection.Client, CouchDB.enumTypeDB.finalJob, job, "1_front.png", png));
            Assert.Equal(-2, CouchDB.PNG_Couch(CouchDB.enumTypeConnection.Client, CouchDB.enumTypeDB.finalJob, job, 1, "front", "all.png", png, false));
        }

        [Fact]
        public void ASheetIsDeletedFromPrepress2()
        {
            string sheet = "inkzone-prepress-2/" + SlicedJob.NewName() + "_1";
            Couch.Put(sheet, new { job = "job" });

            CouchDB.DeleteJob(CouchDB.enumTypeConnection.Client, CouchDB.enumTypeDB.final2Sheet, sheet.Split('/')[1]);

            Assert.Null(Couch.Get(sheet));
        }

        [Fact]
        public void AnUpdateHandlerOfTheSlicedJobsIsRetriedOnceAfterAnError()
        {
            string design = SlicedJob.CouchDbName + "/_design/config", doc = SlicedJob.NewName();
            JObject config = Couch.Get(design);
            config["updates"] = new JObject { ["count"] = "function (doc, req) { doc.calls = (doc.calls || 0) + 1; return [doc, doc.calls > Number(req.query.errors) ? '{\"ok\":true,\"rev\":\"x\"}' : '{\"error\":\"busy\"}']; }" };
            Couch.Put(design, config);
            Couch.Put(SlicedJob.CouchDbName + "/" + doc, new { calls = 0 });

            Assert.Equal("rev", CouchDB.POST_Couch_UpdatesDoc(CouchDB.enumTypeConnection.Client, doc, "count", "errors", "0"));
            Assert.Equal("", CouchDB.POST_Couch_UpdatesDoc(CouchDB.enumTypeConnection.Client, doc, "count", "errors", "100"));
            Assert.Equal(3, (int)Couch.Get(SlicedJob.CouchDbName + "/" + doc).calls);
        }
    }
}
