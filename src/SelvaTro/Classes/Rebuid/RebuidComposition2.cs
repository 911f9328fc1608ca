/*
 * Rebuilds each page's composite images for a job stored in CouchDB and uploads them back. The
 * constructor does all the work. GetSeparations reads the job document and its sheet documents,
 * loads every attachment image and files it into Pages by the page number and side in its name.
 * Then, for each page, the Cyan, Magenta, Yellow and Black separations are merged into one CMYK
 * image, any spot separations are drawn on with SpotImageCreator, and the result is stored as a
 * progressive JPEG attachment. Failures are reported through Error instead of being thrown, so a
 * caller must check Error after construction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using ImageMagick;
using ImageMagick.Factories;
using SelvaTro.DataBase;
using Newtonsoft.Json;

namespace SelvaTro.Classes.Rebuid
{
    class RebuidComposition2 : IDisposable
    {
        /// <summary>
        /// Empty on success; otherwise a message returned by GetSeparations, or an exception
        /// message plus stack trace caught in the constructor.
        /// </summary>
        public string Error { get; private set; } = string.Empty;
        private string jobName = "";
        /// <summary>
        /// Page n lives at index n-1; GetSeparations pads the list with empty pages so gaps in
        /// numbering still leave later pages in their own slots.
        /// </summary>
        private List<CouchJobPage> Pages = new List<CouchJobPage>();
        /// <summary>
        /// Kept when the job document has no resolution array or an empty one; otherwise replaced
        /// by that array's first element.
        /// </summary>
        private int resolution = 25;
        /// <summary>
        /// Filled from the job document's size array and handed to SpotImageCreator; stays empty if
        /// the job has none.
        /// </summary>
        private List<int> size = new List<int>();
        public RebuidComposition2(string _docName)
        {
            LogFiles.SaveLogFile("start rebuild2 : " + _docName, (int)Constants.eLogType.info);
            try
            {
                Error = "";
                jobName = _docName;
                // GetSeparations fills Pages; any non-empty return stops the build before any
                // image is composed or uploaded.
                Error = GetSeparations();

                if (Error != "")
                {
                    return;
                }

                for (int i = 0; i < Pages.Count; i++)
                {
                    CouchJobPage toWork = Pages[i];
                    // Names follow the one-based page number, e.g. the page at index 0 gets
                    // 1_front.png and 1_back.png.
                    toWork.Front.ComposedImageName = string.Format("{0}_front.png", i + 1);
                    toWork.Back.ComposedImageName = string.Format("{0}_back.png", i + 1);
                    // The CMYK step must run first: it replaces each side's ComposedImage, and the
                    // spot step then draws over that result.
                    CreateFinalComposedImageCMYK(ref toWork);
                    CreateFinalComposedImageSpots(ref toWork);

                    InsertComposition2(toWork);
                }
            }
            catch (Exception ex)
            {
                Error = ex.Message + " ||| " + ex.StackTrace;
            }
        }

        /// <summary>
        /// Clears the page list and the error text.
        /// </summary>
        public void Dispose()
        {
            Pages.Clear();
            Error = "";
        }
        /// <summary>
        /// Draws slice lines over the front composite only, with a pixel width derived from
        /// ConfigFile.KeyWidth, then marks the result as CMYK and swaps it in; the back side and a
        /// null front are left alone.
        /// </summary>
        private void InsertLines(ref CouchJobPage cPage)
        {
            if (cPage.Front.ComposedImage != null)
            {
                InsertSliceLinesInPicture imageWithAllLines = new InsertSliceLinesInPicture(cPage.Front.ComposedImage.ToBitmap(), ConfigFile.KeyWidth.MmToPixel(25).ToInt(),
                    _finalColor: new ColorRGB(1, 1, 1));

                imageWithAllLines.ConvertedImage.ColorSpace = ColorSpace.CMYK;
                cPage.Front.ComposedImage = imageWithAllLines.ConvertedImage;
            }
        }
        private string GetSeparations()
        {
            List<string> PagesID = new List<string>();

            // The listing's rows name the sheet documents; rows lacking an id or key, or whose id
            // equals their key, are skipped, so only ids that differ from their key are read as
            // sheets.
            dynamic jobData = JsonConvert.DeserializeObject(CouchDB.Get_Couch_AllSheetDocuments(CouchDB.enumTypeConnection.Client, CouchDB.enumTypeDB.final2Job, jobName));

            for (int sheetIndex = 0; sheetIndex < jobData.rows.Count; sheetIndex++)
            {
                string id = jobData.rows[sheetIndex]["id"];
                string key = jobData.rows[sheetIndex]["key"];
                if (id != null && key != null && id != key)
                {
                    PagesID.Add(id);
                }
            }

            // The job document itself supplies resolution, size and the front/back spot
            // definitions that GetColorFromJob reads.
            string content = CouchDB.Get_Couch_content(CouchDB.enumTypeConnection.Client, CouchDB.enumTypeDB.final2Job, jobName);
            if (content == "")
            {
                return "No job content";
            }
            dynamic dJob = JsonConvert.DeserializeObject(content);
            if (dJob == null)
            {
                return "No valid job structure";
            }

            if (dJob.resolution != null)
            {
                if (dJob.resolution.Count > 0)
                {
                    resolution = dJob.resolution[0];
                }
            }

            if (dJob.size != null)
            {
                for (int i = 0; i < dJob.size.Count; i++)
                {
                    size.Add((int)(dJob.size[i]));
                }
            }

            // A sheet with empty content, unparsable JSON or no attachments is logged and skipped,
            // but one attachment that fails to load as a bitmap aborts the whole build.
            foreach (var sheetID in PagesID)
            {
                content = CouchDB.Get_Couch_content(CouchDB.enumTypeConnection.Client, CouchDB.enumTypeDB.final2Job, sheetID);
                if (content == "")
                {
                    LogFiles.SaveLogFile("No job content: " + sheetID, (int)Constants.eLogType.info);
                    continue;
                }
                dynamic job = JsonConvert.DeserializeObject(content);
                if (job == null)
                {
                    LogFiles.SaveLogFile("No valid job structure: " + sheetID, (int)Constants.eLogType.info);
                    continue;
                }
                if (job._attachments == null)
                {
                    LogFiles.SaveLogFile("No attachements: " + sheetID, (int)Constants.eLogType.info);
                    continue;
                }
                List<CouchImage> images = new List<CouchImage>();
                foreach (var attachement in job._attachments)
                {
                    Bitmap bmp = CouchDB.Get_Couch_Image(CouchDB.enumTypeConnection.Client, CouchDB.enumTypeDB.final2Job, sheetID, attachement.Name);
                    if (bmp == null)
                    {
                        return "Error load image";
                    }
                    CouchImage image = new CouchImage();
                    image.Name = attachement.Name;
                    image.Image = new MagickImage(new MagickFactory().Image.Create(bmp));
                    images.Add(image);
                }
                // Sorting by name fixes the order within a sheet, so when two attachments target
                // the same page and side, the later name wins for composites and separations are
                // appended in name order.
                images.Sort(
                    new Comparison<CouchImage>(
                        delegate(CouchImage a, CouchImage b)
                        {
                            return a.Name.CompareTo(b.Name);
                        }
                        ));
                images.ForEach(im =>
                {
                    // Names are read as page_side_color.png for a separation or page_side for a
                    // ready composite; any other count of parts adds nothing, though two or more
                    // parts still pad Pages.
                    var data = im.Name.Split('_');
                    while (data.Length >= 2 && Pages.Count < data[0].ToInt() - 1)// a page goes to its number's slot, whatever the order of sheets and names
                    {
                        Pages.Add(new CouchJobPage());
                    }
                    // Example: 3_front_Cyan.png on an empty list pads two empty pages (Count 2),
                    // so Count < 3 holds and the new page is appended at index 2.
                    if (data.Length == 3)
                    {
                        int pageNb = data[0].ToInt();
                        string side = data[1];
                        // The extension is dropped so the name matches the ink names used by the
                        // CMYK and spot steps and by the job's spot definitions.
                        string colorName = data[2].RemoveExtraEnd(".png");

                        im.Name = colorName;
                        // Fills the image's colour lists in place from the job's spot definition
                        // of the same name, if there is one.
                        GetColorFromJob(dJob, pageNb, side, colorName, ref im.RGBColor, ref im.CMYKColor);
                        if (Pages.Count < pageNb)
                        {
                            CouchJobPage newPage = new CouchJobPage();
                            newPage.DocID = sheetID;
                            // Side matching here is exact and case-sensitive: any value other than
                            // back is stored on the front.
                            if (side == "back")
                            {
                                newPage.Back.separations.Add(im);
                            }
                            else
                            {
                                newPage.Front.separations.Add(im);
                            }
                            Pages.Add(newPage);
                        }
                        else
                        {
                            // The page takes the id of the last sheet that contributed to it, and
                            // InsertComposition2 later uploads under this id.
                            Pages[pageNb - 1].DocID = sheetID;
                            if (side == "back")
                            {
                                Pages[pageNb - 1].Back.separations.Add(im);
                            }
                            else
                            {
                                Pages[pageNb - 1].Front.separations.Add(im);
                            }
                        }
                    }
                    else if (data.Length == 2)
                    {
                        int pageNb = data[0].ToInt();
                        string side = data[1];

                        if (Pages.Count < pageNb)
                        {
                            CouchJobPage newPage = new CouchJobPage();
                            newPage.DocID = sheetID;
                            // With two parts the side text keeps any extension, so only a bare,
                            // lower-case back selects the back; any other side sets the front
                            // composite.
                            if (side == "back")
                            {
                                newPage.Back.ComposedImage = im.Image;
                            }
                            else
                            {
                                newPage.Front.ComposedImage = im.Image;
                            }
                            Pages.Add(newPage);
                        }
                        else
                        {
                            Pages[pageNb - 1].DocID = sheetID;
                            if (side == "back")
                            {
                                Pages[pageNb - 1].Back.ComposedImage = im.Image;
                            }
                            else
                            {
                                Pages[pageNb - 1].Front.ComposedImage = im.Image;
                            }
                        }
                    }
                });
            }
            return "";
        }
        /// <summary>
        /// Picks the job's front or back array by a case-insensitive side match, then scans each
        /// entry's units for a spot whose name matches case-insensitively.
        /// </summary>
        private void GetColorFromJob(dynamic _job, int _page, string _side, string _name, ref List<double> _rgb, ref List<double> _cmyk)
        {
            try
            {
                dynamic page = null;
                if (_side.ToUpper() == "FRONT")
                {
                    page = _job?.front;
                }
                if (_side.ToUpper() == "BACK")
                {
                    page = _job?.back;
                }
                if (page == null)
                {
                    return;
                }
                foreach (var unit in page)
                {
                    if (unit.units == null)
                    {
                        // A unit without a units member ends the whole search, so later units on
                        // that side are not examined.
                        return;
                    }

                    foreach (var spot in unit.units)
                    {
                        string spotName = spot.name;
                        // Values go only into slots the lists already hold: at most three RGB and
                        // four CMYK values are copied, and the lists never grow.
                        if (spotName.ToUpper() == _name.ToUpper())
                        {
                            if (spot.rgb != null)
                            {
                                for (int i = 0; i < 3; i++)
                                {
                                    if (_rgb.Count > i)
                                    {
                                        _rgb[i] = spot.rgb[i];
                                    }
                                }
                            }
                            if (spot.cmyk != null)
                            {
                                for (int i = 0; i < 4; i++)
                                {
                                    if (_cmyk.Count > i)
                                    {
                                        _cmyk[i] = spot.cmyk[i];
                                    }
                                }
                            }

                            // break leaves only this unit's spot loop; a later unit with the same
                            // spot name overwrites the values.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a spot without a name, is recorded and logged instead of
                // stopping the build.
                Error = ex.Message;
                LogFiles.SaveLogFile(string.Format("rebuild, get spot definition: {0}", ex.Message), (int)Constants.eLogType.message);
            }
        }
        private void CreateFinalComposedImageCMYK(ref CouchJobPage page)
        {
            page.Front = CreateFinalComposedImageCMYK4Side(page.Front);
            page.Back = CreateFinalComposedImageCMYK4Side(page.Back);
        }
        private void CreateFinalComposedImageSpots(ref CouchJobPage page)
        {
            page.Front = CreateFinaleComposedImageSpots4Side(page.Front);
            page.Back = CreateFinaleComposedImageSpots4Side(page.Back);
        }
        private void InsertComposition2(CouchJobPage page)
        {
            // Uploads happen only when ExistsDB returns zero or more for the inkzone-prepress-2
            // database at the local client address; otherwise the page is skipped without a
            // message.
            int statusdb = CouchDB.ExistsDB(string.Format("http://{0}:{1}/{2}", ConfigFile.ClientIPAddress_Local, ConfigFile.ClientPort, "inkzone-prepress-2"));
            if (statusdb >= 0)
            {
                if (page.Front.ComposedImage != null)
                {
                    // The composite is written as a progressive JPEG to a temp file and read back
                    // as bytes for upload under the page's DocID and ComposedImageName.
                    string fn = Path.GetTempFileName();
                    page.Front.ComposedImage.Write(fn, MagickFormat.Pjpeg);
                    byte[] data = File.ReadAllBytes(fn);
                    // The front goes to the final2Sheet database, while the back goes to
                    // final2Job.
                    CouchDB.PNG_Couch(CouchDB.enumTypeConnection.Client, CouchDB.enumTypeDB.final2Sheet, page.DocID, page.Front.ComposedImageName, data);
                    File.Delete(fn);
                }
                if (page.Back.ComposedImage != null)
                {
                    string fn = Path.GetTempFileName();
                    page.Back.ComposedImage.Write(fn, MagickFormat.Pjpeg);
                    byte[] data = File.ReadAllBytes(fn);
                    CouchDB.PNG_Couch(CouchDB.enumTypeConnection.Client, CouchDB.enumTypeDB.final2Job, page.DocID, page.Back.ComposedImageName, data);
                    File.Delete(fn);
                }
            }
        }
        /// <summary>
        /// Builds one CMYK image from the Cyan, Magenta, Yellow and Black separations, matched by
        /// name case-insensitively. The result replaces the side's ComposedImage, so a side with no
        /// separations ends with null even if a composite was loaded for it.
        /// </summary>
        private CouchJobSide CreateFinalComposedImageCMYK4Side(CouchJobSide side)
        {
            double width = 0;
            double height = 0;
            List<MagickImage> ImagesColor = new List<MagickImage>();
            List<string> ordColors = new List<string>()
            {
                "Cyan",
                "Magenta",
                "Yellow",
                "Black"
            };
            for (int i = 0; i < 4; i++)
            {
                CouchImage image = side.separations.Find(el => el.Name.ToUpper() == ordColors[i].ToUpper());
                if (image != null)
                {
                    // Each found plate is forced to single-channel grayscale without alpha so
                    // Combine takes one channel per plate; only the clone is negated later, not
                    // the stored separation.
                    image.Image.ColorSpace = ColorSpace.Gray;
                    image.Image.Alpha(AlphaOption.Off);
                    image.Image.ColorType = ColorType.Grayscale;
                    ImagesColor.Add(new MagickImage(image.Image));
                    // Size comes from the last plate found and also sizes the white images for
                    // missing plates.
                    width = image.Image.Width;
                    height = image.Image.Height;
                }
                else
                {
                    ImagesColor.Add(null);// keeps each ink in its own CMYK channel
                }
            }
            MagickImage composed = null;
            if (side.separations.Count > 0)
            {
                // With only spot separations on this side, the result is a blank white CMYK canvas
                // sized from the first separation, for the spot step to draw on.
                if (ImagesColor.All(im => im == null))
                {
                    if (width <= 0)
                    {
                        width = side.separations[0].Image.Width;
                    }
                    if (height <= 0)
                    {
                        height = side.separations[0].Image.Height;
                    }
                    composed = new MagickImage(MagickColors.White, (uint)width.ToInt(), (uint)height.ToInt());
                    composed.ColorSpace = ColorSpace.CMYK;
                }
                else
                {
                    using (var images = new MagickImageCollection())// combine the separations into a cmyk image
                    {
                        images.AddRange(ImagesColor.Select(im => im ?? new MagickImage(MagickColors.White, (uint)width.ToInt(), (uint)height.ToInt())));
                        if (images.Count > 0)
                        {
                            // Negation turns dark plate pixels into high channel values, that is
                            // ink, and turns the white images for missing plates into zero, so
                            // those channels carry no ink.
                            images.ForEach(u => { u.Negate(); });
                            composed = images.Combine(ColorSpace.CMYK) as MagickImage;

                            composed.ConvertTIFFtoPNG();
                        }
                    }
                }
            }

            side.ComposedImage = composed;
            // The clones are disposed once combined; the composite returned by Combine is a
            // separate image.
            ImagesColor.ForEach(im => { im?.Dispose(); });
            return side;
        }
        /// <summary>
        /// Separations whose names fail IsSolid are treated as spots and passed, with the current
        /// composite and the job size, to SpotImageCreator, whose result becomes the composite;
        /// with no spots the CMYK result is kept.
        /// </summary>
        private CouchJobSide CreateFinaleComposedImageSpots4Side(CouchJobSide side)
        {
            List<CouchImage> spots = new List<CouchImage>();
            spots = side.separations.FindAll(s => !s.Name.IsSolid());

            if (spots.Count > 0)
            {
                side.ComposedImage = new SpotImageCreator(side.ComposedImage, spots, size).finalImageWithSpotColor;
            }

            return side;
        }
    }
}
