using System.Collections.Generic;

namespace Pegasus.Backend.Core.DataObjects
{
    /// <summary>
    /// The standards measured in a colorimetrics experiment.
    /// </summary>
    public class ColorimetricsStandardData
    {
        public List<ColorimetricsStandardDataInfo> StandardDataInfos { get; set; }
    }

    /// <summary>
    /// One standard measurement: which standard, its average absorbance and its concentration.
    /// </summary>
    public class ColorimetricsStandardDataInfo
    {
        public int StandardId { get; set; }

        public double AvgAbs { get; set; }

        public double Concentration { get; set; }
    }
}
