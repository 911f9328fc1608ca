/*
 * Turns a sliced job stored in the server's SlicedJobs database into a client job record plus one
 * PNG per separation, then publishes them. The constructor runs the steps in order: GetDBStruct
 * loads the job document and its sides.zip, Convert2JobStruct builds the DBStruct with ink-key
 * values per separation through GetUnits, and TransformSeparationImages downloads each PNG
 * attachment, crops and pads it through ResizeImage and draws key lines on it. GetUnits leaves
 * CalculatedWidth behind for CropByWidth, so the conversion must run before the image step.
 * Callers then use InsertJobInCouch, InsertDeletePDF4Preview and ChangeJobLogStatusFromServer to
 * publish and report status, and Dispose to release the images.
 */
using ImageMagick;
using ImageMagick.Factories;
using SelvaTro.DataBase;
using SelvaTro.Models;
using SelvaTro.Models.FromServer;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace SelvaTro.Classes {

    internal class ConvertJob {

        private string JobName { get; set; }

        private int Keys { get; set; }

        private double PrintStart { get; set; }

        private double CutOffBottom { get; set; }

        private double PrintHeight { get; set; }

        private double KeyWidth { get; set; }

        /// <summary>
        /// Stored lower-cased by the constructor, so every comparison in this class is against
        /// "sheet".
        /// </summary>
        public string PrepressLayout { get; set; } = "";

        /// <summary>
        /// Empty after a successful conversion; any non-empty text makes
        /// ChangeJobLogStatusFromServer report EndError with it as the message.
        /// </summary>
        public string Error { get; set; }

        public DBStruct JobConverted { get; set; }
        /// <summary>
        /// Filled by TransformSeparationImages, one entry per PNG attachment and named after it;
        /// each entry is uploaded under that name and disposed in Dispose.
        /// </summary>
        public List<MyImage> ListImages { get; set; } = new List<MyImage>();
        /// <summary>
        /// The empty instance made in the constructor is replaced by the document deserialized in
        /// GetDBStruct.
        /// </summary>
        private PPF myPPF;
        /// <summary>
        /// Overwritten for every separation in GetUnits, so it holds the value from the last
        /// separation processed, and CropByWidth reads it.
        /// </summary>
        private double CalculatedWidth; //We need to keep this value to crop the picture in a right way
        private double CalculatedHeight;

        public ConvertJob(string _jobName, int _keys, double _keyWidth, double _printStartBottom, double _cutOffBottom,
         double _printHeight, string _prepressLayout) {
            // An empty job name returns before any field is set, which leaves Error null and myPPF
            // unset.
            if (_jobName == string.Empty) {
                return;
            }

            JobName = _jobName;
            Keys = _keys;
            KeyWidth = _keyWidth;
            PrintStart = _printStartBottom;
            PrintHeight = _printHeight;
            CutOffBottom = _cutOffBottom;
            PrepressLayout = _prepressLayout.ToLower();
            Error = string.Empty;
            myPPF = new PPF();
            // Each step below depends on the one before it, and the first failure stores its
            // message in Error and stops the chain.
            if (!GetDBStruct()) {
                Error = "Invalid DB info for " + JobName;
                return;
            }

            // A PDF input is only useful if coverage calculation or PDF preview is enabled, so a
            // PDF with neither is rejected.
            if (myPPF.InputType == "PDF" && !myPPF.Config.calculate_coverage && !myPPF.Config.pdf4preview) {
                Error = "Not set coverage or preview!";
                return;
            }

            if (!Convert2JobStruct()) {
                Error = "Invalid convertion for " + JobName;
                return;
            }

            // Must follow Convert2JobStruct: CropByWidth needs CalculatedWidth and
            // GetRgbBySideName needs JobConverted, both set there.
            TransformSeparationImages();
            RefilSeparationSize();
        }
        /// <summary>
        /// Appends the key width in pixels to the job's size list, but only when
        /// TransformSeparationImages recorded original plate dimensions, which happens only for
        /// non-sheet layouts with at least one PNG.
        /// </summary>
        private void RefilSeparationSize() {
            if (myPPF.OriginalImageWidth4Plate > 0 && myPPF.OriginalImageHeight4Plate > 0) {
                JobConverted.size.Add(myPPF.OriginalImageKeyWidth);
            }
        }

        public void InsertJobInCouch() {
            // UsePrepress selects the target database layout; any value other than 1 or 2 uploads
            // nothing but still adds the display item.
            if (ConfigFile.UsePrepress == 1) {
                InsertJobInCouch_prepress();
            }

            if (ConfigFile.UsePrepress == 2) {
                InsertJobInCouch_prepress2();
            }

            //PREPRESS MANAGER
            Item4Display id = new Item4Display();
            id.name = JobConverted?._id;
            // Takes the first image whose name splits into exactly two parts on '_', unlike the
            // separation images, whose names carry side and separation parts.
            MagickImage im = ListImages.Find(i => i.Name.Split('_').Length == 2)?.Image;
            if (im != null) {
                // Width 0 keeps the aspect ratio at 65 pixels tall. The image inside ListImages is
                // resized in place, which is why this comes after the uploads above.
                im.Resize(0, 65);
                id.image = im.ToBitmap();
            }

            Items4Display.ItemAdd(id);
        }

        private void InsertJobInCouch_prepress() {
            if (JobConverted != null) {
                // && binds tighter than ||, so this skips either a PDF job without coverage
                // calculation or any preview job.
                if (myPPF.Config.input_format.ToUpper() == "PDF" && !myPPF.Config.calculate_coverage || myPPF.InputType == "preview") {
                    return;
                }

                CouchDB.UPDATE_Couch(JsonConvert.SerializeObject(JobConverted), CouchDB.enumTypeConnection.Client,
                 CouchDB.enumTypeDB.finalJob, JobConverted._id);
                foreach (MyImage item in ListImages) {
                    // Each image is written to a temporary PNG file and read back as bytes for the
                    // attachment upload, and the file is removed afterwards.
                    string path = Path.GetTempFileName();
                    item.Image.Write(path, MagickFormat.Png);
                    byte[] bytes = File.ReadAllBytes(path);
                    CouchDB.PNG_Couch(CouchDB.enumTypeConnection.Client, CouchDB.enumTypeDB.finalJob, JobConverted._id, item.Name,
                     bytes);
                    File.Delete(path);
                }
            }
        }
        private void InsertJobInCouch_prepress2() {
            string url = string.Format("http://{0}:{1}/{2}", ConfigFile.ClientIPAddress_Local, ConfigFile.ClientPort,
             "inkzone-prepress-2");
            // A negative ExistsDB result for the local "inkzone-prepress-2" database skips the
            // upload.
            if (JobConverted == null || CouchDB.ExistsDB(url) < 0) {
                return;
            }

            if (myPPF.Config.input_format.ToUpper() == "PDF" && !myPPF.Config.calculate_coverage || myPPF.InputType == "preview") {
                return;
            }

            List<string> sheetObjIds = new List<string>();
            List<string> toDelete = new List<string>();
            // Writes the job document and fills sheetObjIds with the sheet ids to write and
            // toDelete with ids to remove; both lists come back through ref.
            CouchDB.UPDATE_Couch(JsonConvert.SerializeObject(JobConverted), CouchDB.enumTypeConnection.Client,
             CouchDB.enumTypeDB.final2Job, JobConverted._id, ref sheetObjIds, ref toDelete);
            sheetObjIds.ForEach(s => {
                //insert sheets
                List<string> di = new List<string>();
                CouchDB.UPDATE_Couch(JsonConvert.SerializeObject(JobConverted), CouchDB.enumTypeConnection.Client,
                 CouchDB.enumTypeDB.final2Sheet, s, ref di, ref toDelete);
                // toDelete is passed by ref into each sheet update, and every id it holds is
                // deleted from the final2Job database after each sheet.
                toDelete.ForEach(dd => {
                    //delete non-standard sheet
                    CouchDB.DeleteJob(CouchDB.enumTypeConnection.Client, CouchDB.enumTypeDB.final2Job, dd);
                });
                //insert png files
                foreach (MyImage item in ListImages) {
                    // Every sheet gets its own copy of all separation PNGs, uploaded as
                    // attachments on that sheet's document.
                    string path = Path.GetTempFileName();
                    item.Image.Write(path, MagickFormat.Png);
                    byte[] bytes = File.ReadAllBytes(path);
                    string name = item.Name;
                    CouchDB.PNG_Couch(CouchDB.enumTypeConnection.Client, CouchDB.enumTypeDB.final2Sheet, s, name, bytes);
                    File.Delete(path);
                }
            });
        }


        /// <summary>
        /// Returns true when nothing is left to wait for: no preview applies, the preview was
        /// inserted, or the wait expired. False comes back only when the preview was not inserted,
        /// time has not expired and coverage calculation is off.
        /// </summary>
        public bool InsertDeletePDF4Preview() {
            if (JobConverted != null) {
                if (myPPF.InputType == "PDF" && myPPF.Config.pdf4preview || myPPF.InputType == "preview") {
                    ConvertPDF4Preview c4p = new ConvertPDF4Preview(myPPF);
                    bool res = false;
                    if (ConfigFile.UsePrepress == 1) {
                        res = c4p.InsertPreview();
                    }

                    if (ConfigFile.UsePrepress == 2) {
                        res = c4p.InsertPreview2();
                    }

                    if (res) {
                        // Once the preview is stored, the source job is removed from the server's
                        // SlicedJobs database.
                        CouchDB.DeleteJob(CouchDB.enumTypeConnection.Server, CouchDB.enumTypeDB.SlicedJobs, myPPF.JobName);
                        return true;
                    }
                    // A result of 0 ends the wait: the job is logged as failed and still removed
                    // from the server.
                    if (c4p.TimeExpire() == 0) {
                        c4p.ChangeJobLogStatusFromServer(EnumStatus.Job.EndError, "Expire time for waiting a matching job!");
                        CouchDB.DeleteJob(CouchDB.enumTypeConnection.Server, CouchDB.enumTypeDB.SlicedJobs, myPPF.JobName);
                        return true;
                    }
                    if (myPPF.Config.calculate_coverage) {
                        LogFiles.SaveLogFile("preview not inserted", (int)Constants.eLogType.failed);
                    }

                    return myPPF.Config.calculate_coverage;
                }
            }

            return true;
        }

        /// <summary>
        /// Reports the outcome to the server log entry identified by myPPF.LogID.
        /// </summary>
        public void ChangeJobLogStatusFromServer() {
            if (Error != "") {
                CouchDB.UPDATE_Couch_ServerStatus(myPPF.LogID, CouchDB.enumTypeDB.SlicedJobs, "", EnumStatus.Job.EndError, Error);
                return;
            }

            CouchDB.UPDATE_Couch_ServerStatus(myPPF.LogID, CouchDB.enumTypeDB.SlicedJobs, "", EnumStatus.Job.EndClient, "");
        }

        /// <summary>
        /// Clears the job record, disposes every image in ListImages and disposes the PPF. Call it
        /// only after the insert methods are done with the images.
        /// </summary>
        public void Dispose() {
            JobConverted = null;
            foreach (var item in ListImages) {
                item.Image.Dispose();
            }

            myPPF.Dispose();
        }

        private bool GetDBStruct() {
            bool ret = false;
            try {
                // Loads the job document, then the "sides" entry of its sides.zip attachment,
                // which supplies the Front and Back separations that GetUnits needs.
                string result = CouchDB.Get_Couch_content(CouchDB.enumTypeConnection.Server, CouchDB.enumTypeDB.SlicedJobs, JobName);
                myPPF = JsonConvert.DeserializeObject<PPF>(result);
                ZipArchive zip1 = new ZipArchive(new MemoryStream(CouchDB.Get_Couch_Zip(CouchDB.enumTypeConnection.Server,
                 CouchDB.enumTypeDB.SlicedJobs, JobName, "sides.zip")));
                Sides_db sides =
                 JsonConvert.DeserializeObject<Sides_db>(MyZip.Open((zip1), "sides"));
                myPPF.Front = sides.Front;
                myPPF.Back = sides.Back;
                Error = string.Empty;
                return true;
            } catch (Exception ex) {
                LogFiles.SaveLogFile("failed get job struct: " + ex.Message, (int)Constants.eLogType.failed);
                // The constructor replaces this message with its own when this method returns
                // false.
                Error = "Invalid DB result for " + JobName;
            }

            return ret;
        }

        private bool Convert2JobStruct() {
            bool ret = false;
            DBStruct dbStruct = new DBStruct();
            try {
                dbStruct._id = myPPF.JobName;
                int sn = 1;
                // int.TryParse writes 0 to sn on failure, so an unparseable sheet number gives 0,
                // not the initial 1.
                int.TryParse(myPPF.SheetNumber, out sn);
                dbStruct.sheetnumber = sn;
                dbStruct.plotdlg = "";
                dbStruct.pressname = myPPF.Customer;
                dbStruct.pressid = myPPF.Customer;
                dbStruct.paperextent = new List<double> { myPPF.PSExtentWidth, myPPF.PSExtentHeight };
                // Date uses the current culture's short date pattern; "t" is the short time and
                // "s" the sortable yyyy-MM-ddTHH:mm:ss form.
                dbStruct.date = DateTime.Now.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern);
                dbStruct.time = DateTime.Now.ToString("t");
                dbStruct.timestamp = DateTime.Now.ToString("s");
                dbStruct.status = "scheduled";
                dbStruct.resolution = myPPF.resolution;
                dbStruct.size = myPPF.size;
                dbStruct.eversion = "1";
                dbStruct.keys = myPPF.Keys;
                dbStruct.front = GetUnits(myPPF.Front);
                dbStruct.back = GetUnits(myPPF.Back);
                // A preview file name is set only for a side that has at least one separation.
                if (dbStruct.front.Count > 0) {
                    dbStruct.previewfront = "front.png";
                }

                if (dbStruct.back.Count > 0) {
                    dbStruct.previewback = "back.png";
                }

                JobConverted = dbStruct;
                ret = true;
            } catch (Exception ex) {
                LogFiles.SaveLogFile("convert job struct " + ex.Message, (int)Constants.eLogType.failed);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Builds one Unit per separation of a side with its colour values, code and enciphered
        /// ink-key list. A side whose separations are null yields an empty list.
        /// </summary>
        private List<Unit> GetUnits(Side side) {
            string separator = CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator;
            List<Unit> u = new List<Unit>();
            if (side.separations == null) {
                return u;
            }
            foreach (Separation s in side.separations) {
                Unit newU = new Unit();
                newU.name = s.Name;
                ColorValues color = new ColorValues(newU.name);
                // The colour strings are parsed with double.Parse under the current culture.
                newU.cmyk = Array.ConvertAll(color?.CMYKColor, new Converter<string, double>((s1) => { return double.Parse(s1); })).ToList();
                newU.rgb = Array.ConvertAll(color?.RGBColor, new Converter<string, double>((s2) => { return double.Parse(s2); })).ToList();
                newU.code = Tools.GetCode(newU.name);
                // Sheet layout measures from the bottom cut-off, other layouts from the print
                // start; CropByOffset applies the same rule.
                double startPosition = PrepressLayout == "sheet" ? CutOffBottom : PrintStart; //PrepressLayout=="SHEET" use only CutOffBottom !!!
                CoverageCalculator cc = new CoverageCalculator(s.Slices, s.SlicePixelWidth, s.SlicePixelDivision, Keys, KeyWidth, s.ImageWidth,
                 s.ImageHeight, PrintHeight, startPosition, s.DPI);
                // The key coverage values computed here are written back onto the separation as
                // well as enciphered below.
                s.Keys = cc.KeyValues;

                CalculatedWidth = cc.imageWidth; //We need to keep this value to crop the picture in a right way
                CalculatedHeight = cc.imageHeight;
                string list = string.Empty;
                // Joins the keys as three-decimal values separated by commas; e.g. 12.5, 0 and
                // 3.14159 give "12.500,0.000,3.142".
                for (int i = 0; i < s.Keys.Count(); i++) {
                    string val = s.Keys[i].ToString("0.000");
                    // Replacing per value, before joining, turns a culture decimal comma into a
                    // dot without touching the separating commas.
                    val = val.Replace(",", ".");
                    list += string.Format("{0}{1}", i == 0 ? "" : ",", val);
                }

                // The key for Tools.Encipher is the ASCII bytes of this fixed string.
                byte[] zoneSettingsKey = Encoding.ASCII.GetBytes("ZONE_SETTINGS_KEY_PLACEHOLDER");
                List<byte> b = new List<byte>();
                // Each char becomes its low byte, which matches ASCII for the digits, dots and
                // commas the list contains.
                for (int i = 0; i < list.Length; i++) {
                    b.Add((byte)list[i]);
                }

                newU.zonesettingsx = Tools.Encipher(b.ToArray(), zoneSettingsKey);
                u.Add(newU);
            }

            return u;
        }

        /// <summary>
        /// Returns the RGB of the unit whose code matches the separation name on the given side,
        /// ignoring case. Any failure, including no match or an unknown side, falls back to black
        /// (0, 0, 0).
        /// </summary>
        private ColorRGB GetRgbBySideName(string _side, string _name) {
            ColorRGB rgb = new ColorRGB(0, 0, 0);
            try {
                // A name such as "K.png" is compared as "K".
                if (_name.Length > 4 && _name.EndsWith(".png")) {
                    _name = _name.Substring(0, _name.Length - 4);
                }

                List<Unit> units = new List<Unit>();
                if (_side.ToUpper() == "FRONT")
                    units = JobConverted.front;
                if (_side.ToUpper() == "BACK")
                    units = JobConverted.back;

                IEnumerable<List<double>> query = from p in units
                        where p.code.ToUpper() == _name.ToUpper()
                        select p.rgb;
                // Each of the first three rgb values is cast to a byte.
                return new ColorRGB((byte)query.First()[0], (byte)query.First()[1], (byte)query.First()[2]);
            } catch {
            }
            return rgb;
        }

        private void TransformSeparationImages() {
            try {
                if (myPPF._attachments == null) {
                    return;
                }
                // The key width in millimetres is converted to pixels at the job's first DPI for
                // the slice lines.
                int keyWidth = KeyWidth.MmToPixel(myPPF.FirstDPI).ToInt();
                foreach (dynamic item in myPPF._attachments) {
                    if (item.Name.EndsWith(".png")) {
                        Bitmap b = CouchDB.Get_Couch_Image(CouchDB.enumTypeConnection.Server, CouchDB.enumTypeDB.SlicedJobs,
                         JobName, item.Name);
                        MagickImage im = new MagickImage(new MagickFactory().Image.Create(b));
                        // The original size is recorded before ResizeImage changes it;
                        // RefilSeparationSize relies on these values.
                        if (ConfigFile.PrepressLayout != "sheet") {// we need original dimensions no resize
                            myPPF.OriginalImageWidth4Plate = (int)im.Width;
                            myPPF.OriginalImageHeight4Plate = (int)im.Height;
                            myPPF.OriginalImageKeyWidth = keyWidth;
                        }

                        im = ResizeImage(im);
                        b = im.ToBitmap();
                        // For a name like "a_front_K.png", t[1] is "front" and t[2] is "K.png",
                        // which select the line colour; names with fewer parts use the default
                        // colour.
                        string[] t = ((string)item.Name).Split('_');
                        if (t.Count() > 2) {
                            InsertSliceLinesInPicture ied =
                             new InsertSliceLinesInPicture(b, keyWidth, GetRgbBySideName(t[1], t[2]));
                            MyImage convIm = new MyImage { Name = item.Name, Image = ied.ConvertedImage };
                            ListImages.Add(convIm);
                        } else {
                            InsertSliceLinesInPicture ied = new InsertSliceLinesInPicture(b, keyWidth);
                            MyImage convIm = new MyImage { Name = item.Name, Image = ied.ConvertedImage };
                            ListImages.Add(convIm);
                        }

                        b?.Dispose();
                    }
                }

                // This reads ConfigFile.PrepressLayout, not the PrepressLayout property, when
                // deciding whether to place images on a plate.
                if (ConfigFile.PrepressLayout != "sheet") {
                    // plate or roll
                    ListImages.ForEach(litem => {
                        litem.Image = CreatePlate(ConfigFile.PrepressLayout.ToUpper(), litem.Image);
                    });
                }
            } catch (Exception ex) {
                // Images processed before an exception remain in ListImages, and the constructor
                // still runs RefilSeparationSize afterwards.
                LogFiles.SaveLogFile("transform separation " + ex.Message, (int)Constants.eLogType.failed);
                Error = "transform separation " + ex.Message;
            }
        }

        /// <summary>
        /// Draws key numbers along the top as digits cycling 1 to 9 then 0; e.g. 12 keys give "1 2
        /// 3 4 5 6 7 8 9 0 1 2 ". Null input returns null.
        /// </summary>
        private MagickImage InsertKeyText(MagickImage image) {
            if (image == null) {
                return null;
            }

            MagickReadSettings settings = new MagickReadSettings();
            settings.FillColor = MagickColors.DarkGray;
            settings.FontPointsize = 10;
            settings.BackgroundColor = MagickColors.Transparent;
            settings.TextGravity = Gravity.North;
            settings.TextInterwordSpacing = (KeyWidth).ToInt() - 6;
            settings.Width = image.Width;
            settings.Height = image.Height;
            image.Alpha(AlphaOption.Opaque);
            string code = "label: ";
            for (int k = 0; k < Keys; k++) {
                code += string.Format("{0} ", (k + 1) % 10);
            }

            using (MagickImage keys = new MagickImage(code, settings)) {
                image.Composite(keys, (KeyWidth.ToInt() - 6) / 2, 10, CompositeOperator.Over);
            }

            return image;
        }

        /// <summary>
        /// Places the image bottom-centred on a light grey plate 5 pixels above the bottom edge.
        /// Outside SHEET the plate grows to at least image size plus 10, e.g. an 800x600 image on a
        /// 700x1000 plate gives 810x1000. Any exception returns the input unchanged.
        /// </summary>
        private MagickImage CreatePlate(string typeSetup, MagickImage image) {
            try {
                int height = ConfigFile.PlateHeight.ToInt();
                int width = ConfigFile.PlateWidth.ToInt();
                if (typeSetup != "SHEET") {
                    if (height <= image.Height) {// must be bigger than images!
                        height = (int)image.Height + 10;
                    }

                    if (width <= image.Width) {
                        width = (int)image.Width + 10;
                    }
                }

                MagickImage mim = new MagickImage(MagickColors.LightGray, (uint)width, (uint)height);
                mim.Composite(image, Gravity.South, 0, 5);
                return mim;
            } catch { }

            return image;
        }

        /// <summary>
        /// An index outside 0 to 3 returns the input. Otherwise the image becomes the channel at
        /// that index of a four-image combine, and the other three are transparent blanks.
        /// </summary>
        private MagickImage ConvertGray2Color(MagickImage mi, int index) {
            if (index < 0 || index > 3) {
                return mi;
            }

            using (var images = new MagickImageCollection()) {
                for (int k = 0; k < 4; k++) {
                    if (k == index) {
                        images.Add(mi);
                    } else {
                        MagickImage mm1 = new MagickImage(MagickColors.Transparent, mi.Width, mi.Height);
                        images.Add(mm1);
                    }
                }

                mi = (MagickImage)images.Combine();
            }

            return mi;
        }

        /// <summary>
        /// Returns a greyscale copy in the Gray colour space and leaves the input image unchanged.
        /// </summary>
        private MagickImage ChangeColorSpace(MagickImage im, Color color) {
            MagickImage mi = new MagickImage(im);
            mi.Grayscale();
            mi.ColorSpace = ColorSpace.Gray;
            return mi;
        }

        /// <summary>
        /// Order matters: trim vertically to the print band first, then fit the width to
        /// CalculatedWidth, then pad up to the full print height.
        /// </summary>
        private MagickImage ResizeImage(MagickImage im) {
            CropByOffset(ref im);
            CropByWidth(ref im);
            CreateFinalImage(ref im);
            return im;
        }

        /// <summary>
        /// Crops to the configured print height in pixels, keeping the top rows.
        /// </summary>
        private void CropByHeight(ref MagickImage _im) {
            double h = ConfigFile.PrintHeight.MmToPixel(myPPF.FirstDPI);
            if (h > 0 && _im.Height > h) {
                _im.Crop(_im.Width, (uint)h.ToInt(), Gravity.North);
                _im.ResetPage();
            }
        }

        private void CropByOffset(ref MagickImage _im) {
            double startSide = PrepressLayout == "sheet" ? CutOffBottom : PrintStart;
            startSide = startSide.MmToPixel(myPPF.FirstDPI);
            // h is the number of rows above the printable band. E.g. a 1000 px image with an 800
            // px print height and 50 px start gives h = 150.
            double h = _im.Height - PrintHeight.MmToPixel(myPPF.FirstDPI) - startSide;
            if (h < 0) {
                h = 0;
            }

            // Paints the start area at the bottom white so that no content below the print start
            // remains.
            if (startSide > 0 && _im.Height > startSide) {
                MagickImage mi = new MagickImage(MagickColors.White, _im.Width, (uint)startSide.ToInt());
                _im.Composite(mi, Gravity.South);
            }

            if (h > 0 && _im.Height > h) {
                // Keeps the bottom Height - h rows, 850 in the example above: 800 printable rows
                // plus the 50 white rows.
                _im.Crop(_im.Width, (uint)(_im.Height - h).ToInt(), Gravity.South);
                _im.ResetPage();
            }
        }

        private void CropByWidth(ref MagickImage im) {
            // Wider images are cropped around the centre; narrower ones are centred on a white
            // canvas, e.g. 1000 px at a width of 1200 gets 100 px of white on each side.
            if (im.Width > CalculatedWidth) {
                im.Crop((uint)CalculatedWidth.ToInt(), im.Height, Gravity.Center);
                im.ResetPage();
            }

            if (im.Width < CalculatedWidth) {
                MagickImage mi = new MagickImage(MagickColors.White, (uint)CalculatedWidth.ToInt(), im.Height);
                mi.Composite(im, Gravity.Center);
                // The ref parameter hands the new canvas back to ResizeImage.
                im = mi;
            }
        }

        private void CreateFinalImage(ref MagickImage im) {
            // Uses ConfigFile.PrintHeight, not the PrintHeight property; shorter images are padded
            // with white at the top so their bottom edge stays aligned.
            int h = ConfigFile.PrintHeight.ToInt().MmToPixel(myPPF.FirstDPI);
            if (im.Height < h) {
                MagickImage mi = new MagickImage(MagickColors.White, im.Width, (uint)h);
                mi.Composite(im, Gravity.South);
                im = mi;
            }
        }
    }
}
