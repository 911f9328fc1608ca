/*
 * Rebuilds the printable composite of each page side of a stored job. The constructor loads the
 * job document and its PNG attachments from the CouchDB finalJob database and sorts them into
 * pages by their underscore-separated names. It then merges the Cyan, Magenta, Yellow and Black
 * separations into one CMYK image, lays the other separations over it as spot colours, and,
 * depending on ConfigFile.UsePrepress, uploads each result as an attachment. All of this runs
 * inside the constructor, in that order, with the steps sharing the Pages list and the size read
 * from the job. Failures do not leave the constructor; they end up in Error, which stays empty on
 * success.
 */
using ImageMagick;
using ImageMagick.Factories;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using SelvaTro.DataBase;
using SelvaTro.Classes;

namespace SelvaTro.Classes.Rebuid
{
    /// <summary>
    /// Callers construct it with a job name and read Error afterwards; Dispose only empties the
    /// page list and the error text.
    /// </summary>
    internal class RebuidComposition : IDisposable
    {
        /// <summary>
        /// Index i holds page number i+1; GetSeparations pads gaps with empty pages so this holds
        /// even when page numbers are skipped.
        /// </summary>
        private List<CouchJobPage> Pages = new List<CouchJobPage>();
        /// <summary>
        /// Empty on success; otherwise a reason returned by GetSeparations, or an exception message
        /// joined to its stack trace.
        /// </summary>
        public string Error { get; private set; } = string.Empty;
        private string jobName = "";
        /// <summary>
        /// Defaults to 25 and is replaced by the first value of the job's resolution array when
        /// that array is present and non-empty.
        /// </summary>
        private int resolution = 25;
        /// <summary>
        /// Filled from the job's size array and handed to SpotImageCreator for every side with spot
        /// layers.
        /// </summary>
        private List<int> size = new List<int>();

        public RebuidComposition(string _docName)
        {
            try
            {
                Error = "";
                jobName = _docName;
                // On any load failure this returns before composing, with Pages still empty, so
                // nothing is uploaded.
                Error = GetSeparations();
                if (Error != "") return;

                foreach (var p in Pages.Select((v, i) => new { v, i }))
                {
                    var index = p.i;
                    var page = p.v;
                    // Names follow the page number, e.g. the second page gets 2_front.png and
                    // 2_back.png; these become the attachment names on upload.
                    page.Front.ComposedImageName = index + 1 + "_" + "front.png";
                    page.Back.ComposedImageName = index + 1 + "_" + "back.png";
                    // The CMYK step must come first: the spot step draws on the ComposedImage it
                    // sets.
                    CreateFinalComposedImageCMYK(ref page);
                    CreateFinalComposedImageSpots(ref page);
                    // A value of 1 writes 8-bit PNGs into the finalJob database and 2 writes full
                    // PNGs into final2Job; any other value composes without uploading.
                    if (ConfigFile.UsePrepress == 1)
                        InsertComposition(page);
                    if (ConfigFile.UsePrepress == 2)
                    {
                        InsertComposition2(page);
                    }
                }
            }
            catch (Exception r)
            {
                // An exception aborts the remaining pages, but pages already uploaded stay
                // uploaded.
                Error = r.Message + " ||| " + r.StackTrace;
            }
        }

        public void Dispose()
        {
            Pages.Clear();
            Error = "";
        }



        /// <summary>
        /// Replaces only the front composite with the image built by InsertSliceLinesInPicture,
        /// with ConfigFile.KeyWidth passed through MmToPixel at 25; after the round trip through a
        /// Bitmap, the colour space is set back to CMYK.
        /// </summary>
        private void InsertLines(ref CouchJobPage cPage)
        {
            if (cPage.Front.ComposedImage != null)
            {
                InsertSliceLinesInPicture cNewImage = new InsertSliceLinesInPicture(cPage.Front.ComposedImage.ToBitmap(), ExtendedMethods.MmToPixel(ConfigFile.KeyWidth, 25d).ToInt(), new ColorRGB(1, 1, 1));
                cNewImage.ConvertedImage.ColorSpace = ColorSpace.CMYK;
                cPage.Front.ComposedImage = cNewImage.ConvertedImage;
            }
        }

        private string GetSeparations()
        {
            // An empty reply is treated as a missing job.
            string dbcontent = CouchDB.Get_Couch_content(CouchDB.enumTypeConnection.Client, CouchDB.enumTypeDB.finalJob, jobName);
            if (dbcontent == "") return "No job content";
            dynamic dJob = JsonConvert.DeserializeObject(dbcontent);
            if (dJob == null) return "No valid job structure";
            if (dJob._attachments == null) return "No attachements";
            if ((dJob.resolution != null) && (dJob.resolution.Count > 0))
                resolution = dJob.resolution[0];

            if (dJob.size != null)
                for (int i = 0; i < dJob.size.Count; i++)
                    size.Add((int)dJob.size[i]);

            List<CouchImage> Images;

            Images = new List<CouchImage>();
            // Every attachment is downloaded before any is sorted into pages, so one failed
            // download returns an error with Pages still empty.
            foreach (var a in dJob._attachments)
            {
                Bitmap b = CouchDB.Get_Couch_Image(CouchDB.enumTypeConnection.Client, CouchDB.enumTypeDB.finalJob, jobName, a.Name);
                if (b == null) return "Error load image";
                CouchImage im = new CouchImage();
                im.Name = a.Name;
                MagickFactory mf = new MagickFactory();
                im.Image = new MagickImage(mf.Image.Create(b));
                Images.Add(im);
            }
            //ganz wichtig
            Images.Sort(delegate(CouchImage a, CouchImage b)
            {
                // The name order fixes the order in which separations enter each side's list. That
                // order decides which entry is separations[0], used for the blank canvas size, and
                // the order in which spot layers reach SpotImageCreator.
                return a.Name.CompareTo(b.Name);
            });
            Images.ForEach(im =>
            {
                // Names are split on underscores: "2_front_Cyan.png" has three parts and is a
                // separation, a two-part name is a ready composition, and other shapes are
                // ignored.
                string[] sName = im.Name.Split('_');
                while (sName.Length >= 2 && Pages.Count < sName[0].ToInt() - 1) Pages.Add(new CouchJobPage());// a page goes to its number's slot, whatever the sort
                if (sName.Length == 3)//separation
                {
                    int page = sName[0].ToInt();
                    string side = sName[1];
                    string ext = sName[2].RemoveExtraEnd(".png");
                    // From here on the image is known only by its ink name, e.g. Cyan, which the
                    // CMYK and spot steps match against.
                    im.Name = ext;
                    GetColorFromJob(dJob, page, side, ext, ref im.RGBColor, ref im.CMYKColor);
                    // After padding, Count is at least page-1, so a page appended here lands at
                    // index page-1. For example, a first image 3_front_Cyan.png pads Pages to two
                    // entries and then adds page 3 at index 2.
                    if (Pages.Count < page)
                    {
                        CouchJobPage p = new CouchJobPage();
                        if (side == "back")
                            p.Back.separations.Add(im);
                        else p.Front.separations.Add(im);
                        Pages.Add(p);
                    }
                    else
                    {
                        if (side == "back")
                            Pages[page - 1].Back.separations.Add(im);
                        else Pages[page - 1].Front.separations.Add(im);
                    }
                }
                // Stored as the side's ComposedImage, but CreateFinalComposedImageCMYK4Side later
                // assigns that property again in every case.
                if (sName.Length == 2)//composition
                {
                    int page = sName[0].ToInt();
                    string side = sName[1];
                    if (Pages.Count < page)
                    {
                        CouchJobPage p = new CouchJobPage();
                        if (side == "back")
                            p.Back.ComposedImage = im.Image;
                        else p.Front.ComposedImage = im.Image;
                        Pages.Add(p);
                    }
                    else
                    {
                        if (side == "back")
                            Pages[page - 1].Back.ComposedImage = im.Image;
                        else Pages[page - 1].Front.ComposedImage = im.Image;
                    }
                }
            });
            return "";
        }
        /// <summary>
        /// Finds the ink in the job's front or back array, matching unit names case-insensitively,
        /// and writes its values into the lists in place. The lists are never grown, so only as
        /// many values are written as each list already holds, at most 3 RGB and 4 CMYK.
        /// </summary>
        private void GetColorFromJob(dynamic _job, int _page, string _side, string _name, ref List<double> _rgb, ref List<double> _cmyk)
        {
            try
            {
                dynamic rside = null;
                if (_side.ToUpper() == "FRONT")
                    rside = _job?.front;
                if (_side.ToUpper() == "BACK")
                    rside = _job?.back;
                if (rside == null) return;
                foreach (var p in rside)
                {
                    // An entry without units ends the whole search, not just this entry.
                    if (p.units == null) return;
                    foreach (var u in p.units)
                        if (u.name.ToUpper() == _name.ToUpper())
                        {
                            if (u.rgb != null)
                                for (int i = 0; i < 3; i++)
                                    if (_rgb.Count > i) _rgb[i] = u.rgb[i];
                            if (u.cmyk != null)
                                for (int i = 0; i < 4; i++)
                                    if (_cmyk.Count > i) _cmyk[i] = u.cmyk[i];
                            // Break leaves only this entry's units; later entries are still
                            // searched, so a later match overwrites earlier values.
                            break;
                        }
                }
            }
            catch (Exception r)
            {
                // The error is kept and logged instead of thrown, so one bad ink definition does
                // not stop the loading.
                Error = r.Message;
                LogFiles.SaveLogFile(string.Format("rebuild, get spot definition: {0}", r.Message), (int)Constants.eLogType.message);
            }
        }


        #region CompositeImage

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

        private void InsertComposition(CouchJobPage page)
        {
            if (page.Front.ComposedImage != null)
            {
                // The image goes through a temp file because PNG_Couch takes bytes; the file is
                // deleted once the bytes are stored.
                string fn = Path.GetTempFileName();
                page.Front.ComposedImage.Write(fn, MagickFormat.Png8);
                byte[] fpng = File.ReadAllBytes(fn);
                SelvaTro.DataBase.CouchDB.PNG_Couch(SelvaTro.DataBase.CouchDB.enumTypeConnection.Client, SelvaTro.DataBase.CouchDB.enumTypeDB.finalJob, jobName, page.Front.ComposedImageName, fpng);
                File.Delete(fn);
            }
            if (page.Back.ComposedImage != null)
            {
                string bn = Path.GetTempFileName();
                page.Back.ComposedImage.Write(bn, MagickFormat.Png8);
                byte[] bpng = File.ReadAllBytes(bn);
                SelvaTro.DataBase.CouchDB.PNG_Couch(SelvaTro.DataBase.CouchDB.enumTypeConnection.Client, SelvaTro.DataBase.CouchDB.enumTypeDB.finalJob, jobName, page.Back.ComposedImageName, bpng);
                File.Delete(bn);
            }
        }
        private void InsertComposition2(CouchJobPage page)
        {
            // Uploads only when the inkzone-prepress-2 database at the local client address
            // returns a status of zero or more.
            int statusdb = CouchDB.ExistsDB(string.Format("http://{0}:{1}/{2}", ConfigFile.ClientIPAddress_Local, ConfigFile.ClientPort, "inkzone-prepress-2"));
            if (statusdb >= 0)
            {
                if (page.Front.ComposedImage != null)
                {
                    string fn = Path.GetTempFileName();
                    page.Front.ComposedImage.Write(fn, MagickFormat.Png);
                    byte[] fpng = File.ReadAllBytes(fn);
                    SelvaTro.DataBase.CouchDB.PNG_Couch(SelvaTro.DataBase.CouchDB.enumTypeConnection.Client, SelvaTro.DataBase.CouchDB.enumTypeDB.final2Job, jobName, page.Front.ComposedImageName, fpng);
                    File.Delete(fn);
                }
                if (page.Back.ComposedImage != null)
                {
                    string bn = Path.GetTempFileName();
                    page.Back.ComposedImage.Write(bn, MagickFormat.Png);
                    byte[] bpng = File.ReadAllBytes(bn);
                    SelvaTro.DataBase.CouchDB.PNG_Couch(SelvaTro.DataBase.CouchDB.enumTypeConnection.Client, SelvaTro.DataBase.CouchDB.enumTypeDB.final2Job, jobName, page.Back.ComposedImageName, bpng);
                    File.Delete(bn);
                }
            }
        }


        /// <summary>
        /// Builds one CMYK image from a side's process separations; a side with no separations at
        /// all ends with a null ComposedImage.
        /// </summary>
        private CouchJobSide CreateFinalComposedImageCMYK4Side(CouchJobSide side)
        {
            double width = 0;
            double height = 0;

            List<MagickImage> colorImages = new List<MagickImage>();
            // Order matters: Combine assigns the images to the C, M, Y and K channels in list
            // order.
            List<string> ordColors = new List<string>() { "Cyan", "Magenta", "Yellow", "Black" };
            for (int i = 0; i < 4; i++)
            {
                CouchImage toAdd = side.separations.Find((el) =>
                {
                    return el.Name.ToUpper() == ordColors[i].ToUpper();
                });
                if (toAdd != null)
                {
                    // These calls change the stored separation itself, not only the copy added
                    // below.
                    toAdd.Image.ColorSpace = ColorSpace.Gray;
                    toAdd.Image.Alpha(AlphaOption.Off);
                    toAdd.Image.ColorType = ColorType.Grayscale;
                    colorImages.Add(new MagickImage(toAdd.Image));
                    // Width and height end up as those of the last process ink found, and they
                    // size the white fillers.
                    width = toAdd.Image.Width;
                    height = toAdd.Image.Height;
                }
                else colorImages.Add(null);// keeps each ink in its own CMYK channel
            }
            MagickImage finalCMYK = null;
            if (side.separations.Count > 0)
            {
                // With only spot inks, a white CMYK canvas the size of the first separation gives
                // SpotImageCreator a base.
                if (colorImages.All(im => im == null))
                {
                    if (width <= 0) width = side.separations[0].Image.Width;
                    if (height <= 0) height = side.separations[0].Image.Height;
                    finalCMYK = new MagickImage(MagickColors.White, (uint)width.ToInt(), (uint)height.ToInt());
                    finalCMYK.ColorSpace = ColorSpace.CMYK;
                }
                else
                {
                    IEnumerable<IMagickImage<byte>> col = colorImages.Select(im => im ?? new MagickImage(MagickColors.White, (uint)width.ToInt(), (uint)height.ToInt()));
                    using (MagickImageCollection collection = new MagickImageCollection())
                    {
                        collection.AddRange(col);
                        if (collection.Count > 0)
                        {
                            // Each separation is negated so dark pixels become high channel
                            // values, e.g. a black pixel in the Cyan separation becomes full cyan.
                            // A white filler becomes zero, meaning no ink in its channel.
                            collection.ForEach(u => { u.Negate(); });
                            finalCMYK = (MagickImage)collection.Combine(ColorSpace.CMYK);
                            finalCMYK.ConvertTIFFtoPNG(MagickFormat.Png24);
                        }
                    }
                }
            }
            side.ComposedImage = finalCMYK;
            // Releases the grayscale copies; finalCMYK is the new image produced by Combine.
            colorImages.ForEach(im =>
            {
                im?.Dispose();
            });
            return side;
        }

        /// <summary>
        /// Every separation whose name Tools.IsSolid rejects counts as a spot and is laid over the
        /// current ComposedImage; with none, the side is returned unchanged.
        /// </summary>
        private CouchJobSide CreateFinaleComposedImageSpots4Side(CouchJobSide side)
        {
            List<CouchImage> spotImages = new List<CouchImage>();
            spotImages = side.separations.FindAll((s) =>
            {
                return !Tools.IsSolid(s.Name);
            });
            if (spotImages.Count > 0)
            {
                side.ComposedImage = new SpotImageCreator(side.ComposedImage, spotImages, size).finalImageWithSpotColor;
            }
            return side;
        }



        #endregion
    }
}
