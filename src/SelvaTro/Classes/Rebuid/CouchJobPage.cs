/*
 * Data classes describe a job page with front and back sides, each holding a composed image and
 * its spot-color separations. SpotImageCreator takes a CMYK preview and a list of separations,
 * tints each separation with its RGB color and composites it centered onto the preview. If a third
 * size value is positive, it then crops the uniform border, passes the result to
 * InsertSliceLinesInPicture and turns it into a plate. Failures are logged and the caller gets the
 * unmodified CMYK preview back, so the public result is never left null when a preview was given.
 */
using ImageMagick;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SelvaTro.Forms.Preview;

namespace SelvaTro.Classes.Rebuid
{
    class CouchImage
    {
        public String Name { get; set; } = "";
        /// <summary>
        /// Four components, all zero by default; nothing in this file reads it.
        /// </summary>
        public List<double> CMYKColor = new List<double> { 0d, 0d, 0d, 0d };
        /// <summary>
        /// Read as bytes by FinalSpotImageBuilder at indexes 0 to 2, so it needs at least three
        /// entries.
        /// </summary>
        public List<double> RGBColor = new List<double> { 254d, 216d, 177d };
        public MagickImage Image { get; set; }


    }

    class CouchJobSide
    {
        public String ComposedImageName { get; set; } = "";
        public MagickImage ComposedImage { get; set; }
        /// <summary>
        /// Spot separations for this side, in the order they are composited.
        /// </summary>
        public List<CouchImage> separations { get; set; } = new List<CouchImage>();

    }

    class CouchJobPage
    {
        public string DocID { get; set; } = "";
        /// <summary>
        /// Both sides start as empty objects rather than null.
        /// </summary>
        public CouchJobSide Front { get; set; } = new CouchJobSide();
        public CouchJobSide Back { get; set; } = new CouchJobSide();
    }

    class SpotImageCreator
    {
        /// <summary>
        /// Holds the CMYK image itself when no usable spot image is built.
        /// </summary>
        public MagickImage finalImageWithSpotColor { get; private set; }

        /// <summary>
        /// The third entry of size, when present and positive, is passed as the slice-line count to
        /// InsertSliceLinesInPicture and selects the plate path.
        /// </summary>
        public SpotImageCreator(MagickImage CMYKImage, List<CouchImage> spotSeparations, List<int> size)
        {
            finalImageWithSpotColor = CMYKImage;
            if (CMYKImage != null)
            {
                MagickImage spotImage = FinalSpotImageBuilder(CMYKImage, spotSeparations, size);
                // An image with zero width or height is treated as a failed build and the CMYK
                // image is kept.
                if (spotImage?.Width > 0 && spotImage?.Height > 0)
                {
                    finalImageWithSpotColor = spotImage;
                }
            }
        }

        private MagickImage FinalSpotImageBuilder(MagickImage CMYKPreview, List<CouchImage> SpotSeparations, List<int> size)
        {
            // With no separations the preview is returned untouched and the plate step is skipped
            // too, even when size asks for it.
            if (SpotSeparations.Count() == 0)
            {
                return CMYKPreview;
            }
            
            // For example, size {w, h, 3} enables the plate with 3 passed on; size {w, h} or {w,
            // h, 0} disables it.
            bool bplate = size.Count >= 3 && size[2] > 0;

            // This empty image is only a placeholder: the first loop pass replaces it with the
            // preview instance returned by the composition.
            var finalSpot = new MagickImage();
            try
            {
                SpotSeparations.ForEach(element =>
                {
                    MagickColor c = MagickColor.FromRgb((Byte)element.RGBColor[0].ToInt(),
                                                        (Byte)element.RGBColor[1].ToInt(),
                                                        (Byte)element.RGBColor[2].ToInt());
                    // The separation's own image is changed in place before it is laid over the
                    // preview.
                    element.Image.ConvertGray2Color(c, true);

                    // Composition draws onto CMYKPreview and returns that same object, so every
                    // separation accumulates on the caller's preview and finalSpot ends up
                    // referring to it.
                    finalSpot = ImageOrientationComposition(CMYKPreview, element.Image, 0, CompositeOperator.Over, Channels.All);
                });
                if (bplate)
                {
                    // The border is trimmed before slicing so the slice lines are placed relative
                    // to the content area only.
                    var p = RemoveBorder(finalSpot);
                    var s = new InsertSliceLinesInPicture(p.ToBitmap<Byte>(), size[2]);
                    p = s.ConvertedImage;
                    finalSpot = p.CreatePlate("Plate");
                }
            }
            catch (Exception ex)
            {
                LogFiles.SaveLogFile("Failed create preview spots image! " + ex.Message, (int)Constants.eLogType.failed);
                // If the exception came before the first composition, finalSpot is still the
                // placeholder and is disposed; otherwise it is the preview and must stay alive
                // because it is returned.
                if (!ReferenceEquals(finalSpot, CMYKPreview))// the spots are laid onto the preview itself
                {
                    finalSpot.Dispose();
                }
                return CMYKPreview;
            }
            return finalSpot;
        }

        /// <summary>
        /// Orientation picks the gravity on a 3x3 grid numbered 1 to 9, from Northwest to Southeast
        /// row by row; 0 and 5 both center. Any other value leaves the base unchanged.
        /// </summary>
        private MagickImage ImageOrientationComposition(MagickImage baseImage, MagickImage overImage, int Orientation, CompositeOperator @operator, Channels channels = Channels.All)
        {
            try
            {
                switch (Orientation)
                {
                    case 0:
                        baseImage.Composite(overImage, Gravity.Center, @operator, channels);
                        break;
                    case 1:
                        baseImage.Composite(overImage, Gravity.Northwest, @operator, channels);
                        break;
                    case 2:
                        baseImage.Composite(overImage, Gravity.North, @operator, channels);
                        break;
                    case 3:
                        baseImage.Composite(overImage, Gravity.Northeast, @operator, channels);
                        break;
                    case 4:
                        baseImage.Composite(overImage, Gravity.West, @operator, channels);
                        break;
                    case 5:
                        baseImage.Composite(overImage, Gravity.Center, @operator, channels);
                        break;
                    case 6:
                        baseImage.Composite(overImage, Gravity.East, @operator, channels);
                        break;
                    case 7:
                        baseImage.Composite(overImage, Gravity.Southwest, @operator, channels);
                        break;
                    case 8:
                        baseImage.Composite(overImage, Gravity.South, @operator, channels);
                        break;
                    case 9:
                        baseImage.Composite(overImage, Gravity.Southeast, @operator, channels);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged at info level and the base image is still returned, so
                // a failed composition is silent to the caller.
                LogFiles.SaveLogFile("Image composition: " + ex.Message, (int)Constants.eLogType.info);
            }
            return baseImage;
        }

        private MagickImage RemovePlate(MagickImage _image)
        {
            int w, ci = -1, wi = -1, si = -1;
            using (IPixelCollection<byte> pixels = _image.GetPixels())
            {
                w = (int)_image.Width / 2;

                for (int h = 1; h < _image.Height; h++)
                {
                    IPixel<byte> pixel = pixels.GetPixel(w, h);
                    if ((MagickColor)pixel.ToColor() != MagickColors.LightGray)
                    {
                        wi = h;
                        break;
                    }
                }

                for (int h = (int)_image.Height - 1; h > 0; h--)
                {
                    IPixel<byte> pixel = pixels.GetPixel(w, h);
                    if ((MagickColor)pixel.ToColor() != MagickColors.LightGray)
                    {
                        si = h;
                        break;
                    }
                }

                int h2 = (int)_image.Height / 2;

                for (w = 1; w < _image.Width; w++)
                {
                    IPixel<byte> pixel = pixels.GetPixel(w, h2);
                    if ((MagickColor)pixel.ToColor() != MagickColors.LightGray)
                    {
                        ci = w;
                        break;
                    }
                }
            }

            if (wi > 0 && ci > 0 && si > 0)
            {
                return (MagickImage)_image.Clone(ci, wi, (uint)(_image.Width - (ci * 2)), (uint)(si - wi));
            }
            return _image;
        }

        /// <summary>
        /// Finds a single border color and crops it away, taking the left margin as equal to the
        /// right one; it returns the input itself when no edge is found.
        /// </summary>
        private MagickImage RemoveBorder(MagickImage _image)
        {
            int w, ci = -1, wi = -1, si = -1;
            // Transparent means no border color yet; the first sampled pixel that is not
            // transparent becomes the border color.
            MagickColor bc = MagickColors.Transparent;
            using (IPixelCollection<byte> pixels = _image.GetPixels())
            {
                w = (int)_image.Width / 2;

                // Scans down the middle column from row 1: with a 20-pixel border on a 1000x800
                // image, row 1 sets the border color and row 20 gives wi = 20.
                for (int h = 1; h < _image.Height; h++)
                {
                    MagickColor pixel = (MagickColor)pixels.GetPixel(w, h).ToColor();

                    if (pixel != bc)
                    {
                        if (bc == MagickColors.Transparent)
                        {
                            bc = (MagickColor)pixels.GetPixel(w, h).ToColor();
                        }
                        else
                        {
                            wi = h;
                            break;
                        }
                    }
                }

                // Scans up from the last row; in the same example the first non-border pixel is at
                // row 779, so si = 779.
                for (int h = (int)_image.Height - 1; h > 0; h--)
                {
                    MagickColor pixel = (MagickColor)pixels.GetPixel(w, h).ToColor();

                    if (pixel != bc)
                    {
                        if (bc == MagickColors.Transparent)
                        {
                            bc = (MagickColor)pixels.GetPixel(w, h).ToColor();
                        }
                        else
                        {
                            si = h;
                            break;
                        }
                    }
                }

                int h2 = (int)_image.Height / 2;

                // Scans the middle row from column 1; the example gives ci = 20.
                for (w = 1; w < _image.Width; w++)
                {
                    MagickColor pixel = (MagickColor)pixels.GetPixel(w, h2).ToColor();
                    if (pixel != bc)
                    {
                        if (bc == MagickColors.Transparent)
                        {
                            bc = (MagickColor)pixels.GetPixel(w, h2).ToColor();
                        }
                        else
                        {
                            ci = w;
                            break;
                        }
                    }
                }
            }

            // An index still at -1, for example on an image of one flat color, leaves the image
            // uncropped.
            if (wi > 0 && ci > 0 && si > 0)
            {
                // The example crops at (20, 20) with width 1000 - 40 = 960 and height 779 - 20 =
                // 759.
                return new MagickImage(_image.Clone(ci, wi, (uint)(_image.Width - (ci * 2)), (uint)(si - wi)));
            }
            return _image;
        }

    }
}
