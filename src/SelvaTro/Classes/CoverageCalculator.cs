using SelvaTro.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelvaTro.Classes
{
    internal class CoverageCalculator
    {
        public double imageWidth { get; private set; }

        public double imageHeight { get; private set; }

        public List<double> KeyValues { get; private set; } = new List<double>();

        private List<Slice> SliceList { get; set; }
        private List<double> keysPoints;
        private int keysNumber;
        private double keyWidth;
        private double sliceWidth;
        private double sliceDivision;

        private double offsetTop;
        private double offsetBottom;
        private double expectedHeight;

        public CoverageCalculator(List<Slice> _sliceList, double _slicePixelWidth, double _slicePixelDivision, int _keys, double _keyWidth, double _width, double _height, double _printHeight, double _printStart, double _dpi)
        {
            imageWidth = _width;
            imageHeight = _height;
            keysNumber = _keys;
            keyWidth = _keyWidth.MmToPixel(_dpi);
            sliceWidth = _slicePixelWidth;
            sliceDivision = _slicePixelDivision <= 0 ? 1 : _slicePixelDivision;
            offsetTop = (imageHeight - _printHeight - _printStart).MmToPixel(_dpi) / sliceDivision;
            offsetBottom = (_printStart).MmToPixel(_dpi) / sliceDivision;
            expectedHeight = _printHeight;
            keysPoints = new List<double>();

            SliceList = _sliceList;

            try
            {
                CropImageByKeysWidth();
                CropImageByOffSet(offsetTop.ToInt(), offsetBottom.ToInt());

                imageHeight -= (offsetTop + offsetBottom);

                CalculationKeysPoints();
                SliceImageAndGetCoverage();
                CalculateCoverageForKeys();
            }
            catch (Exception x)
            {
                LogFiles.SaveLogFile("coverage calculation " + x.Message, (int)Constants.eLogType.failed);
            }
        }

        private void CropImageByHeight(double expectedHeight, double _dpi)
        {
            int offSetHeight = (((imageHeight - (expectedHeight.MmToPixel(_dpi))) / sliceDivision).ToInt());

            if (offSetHeight > 0)
                foreach (Slice s in SliceList)
                {
                    if (s.coverage.Count > offSetHeight)
                    {
                        s.coverage.RemoveRange(s.coverage.Count - offSetHeight, offSetHeight);
                    }
                }
        }

        private void CropImageByKeysWidth()
        {
            double keysWidth = (keyWidth * keysNumber);
            double slicesWidth = SliceList.Count * sliceWidth;

            if (keysWidth < slicesWidth)
            {
                int offsetSlices = (((slicesWidth - keysWidth) / (2 * sliceWidth)).ToInt());
                for (int i = offsetSlices; i > 0; i--)
                {
                    SliceList.RemoveAt(0);
                    SliceList.RemoveAt(SliceList.Count - 1);
                }
            }
            else if (keysWidth > slicesWidth)
            {
                int offsetSlices = (((keysWidth - slicesWidth) / (2 * sliceWidth)).ToInt());
                for (int i = offsetSlices; i > 0; i--)
                {
                    var toInsert = new Slice();
                    SliceList.Insert(0, toInsert);
                    var toAdd = new Slice();
                    SliceList.Add(toAdd);
                }
                if ((keysWidth - slicesWidth) % 2 != 0)
                {
                    var toAdd = new Slice();
                    SliceList.Add(toAdd);
                }
            }
            imageWidth = keysWidth;
        }

        private void CropImageByOffSet(int offsetTop, int offsetBottom)
        {
            if (offsetTop > 0 || offsetBottom > 0)
                foreach (Slice s in SliceList)
                {
                    if (s.coverage.Count > offsetBottom)
                        for (int i = s.coverage.Count - offsetBottom; i < s.coverage.Count; i++)
                        {
                            s.coverage[i] = 0;
                        }

                    if (s.coverage.Count > offsetTop)
                        for (int i = 0; i < offsetTop; i++)
                        {
                            s.coverage[i] = 0;
                        }
                }
            if (offsetTop < 0)
            {
                foreach (Slice s in SliceList)
                {
                    if (s.coverage.Count > 0)
                        s.coverage.InsertRange(0, Enumerable.Repeat(0.0, -1 * offsetTop));
                }
            }
        }

        private void CalculationKeysPoints()
        {
            double keysWidth = keyWidth * keysNumber;

            keysPoints = new List<double>();
            for (int i = 0; i < keysNumber; i++)
            {
                double tmpKey = ((imageWidth - keysWidth) / 2) + (i * keyWidth);
                if (tmpKey < 0 || tmpKey > imageWidth)
                    tmpKey = -1;
                keysPoints.Add(tmpKey);
            }
        }

        private void SliceImageAndGetCoverage()
        {
            int counter = -1;
            foreach (Slice s in SliceList)
            {
                counter++;
                s.startPoint = counter * sliceWidth;
                s.endPoint = s.startPoint + sliceWidth;
            }
        }

        private void CalculateCoverageForKeys()
        {
            double startkey = 0;
            double endkey = 0;
            KeyValues.Clear();
            for (int i = 0; i < keysNumber; i++)
            {
                startkey = (i * keyWidth);
                endkey = ((i + 1) * keyWidth);

                var value = SliceList.FindAll(el => (el.startPoint > startkey && el.startPoint < endkey) ||
                                                    (el.endPoint > startkey && el.endPoint < endkey));

                var valueAvg = value.Sum(s => s.coverage == null || s.coverage.Count == 0 ? 0 : s.coverage.Average());
                var max = value.Max(el => (el.coverage == null ? 0 : el.coverage.Count));

                KeyValues.Add(valueAvg / value.Count);
            }
        }
    }
}
