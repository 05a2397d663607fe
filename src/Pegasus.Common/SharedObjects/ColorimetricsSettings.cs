/*
 * Carries the settings of one colorimetrics measurement as plain get/set properties with no
 * checks, and covers sample and standard runs alike through the IsStandard flag. The replicate
 * counters, the standard id and the group Guids sit beside the experiment link, and the class does
 * not tie any of them together.
 */
using System;
using System.Collections.Generic;

namespace DataStorage.SharedObjects
{
    /// <summary>
    /// The settings of a colorimetrics sample or standard measurement.
    /// ColorimetricsDataInfo holds the serialized standards of an existing experiment.
    /// </summary>
    public class ColorimetricsSettings
    {
        public string SearchableAppName { get; set; }

        public string SampleType { get; set; }

        public string BeamPath { get; set; }

        public double CuvettePathLength { get; set; }

        public string CurveType { get; set; }

        public int ReplicateNumber { get; set; }

        public int CurrentReplicateNo { get; set; }

        public int CurrentLoadStandardId { get; set; }

        public bool IsStandard { get; set; }

        public double StandardConcentration { get; set; }

        public Guid StandardGroupId { get; set; }

        public Guid ReplicateGroupId { get; set; }

        public bool IsStandardFromExistingExperiment { get; set; }

        public Guid ExperimentId { get; set; }

        /// <summary>
        /// This is plain text; deserializing it is left to callers, and nothing here confirms that
        /// it matches ExperimentId or IsStandardFromExistingExperiment.
        /// </summary>
        public string ColorimetricsDataInfo { get; set; }

        public List<string> DynamicColumns { get; set; }
    }
}
