/*
 * Describes, as plain get/set property bags with no constructors or checks, the settings of each
 * kind of sample measurement: UV-Vis, nucleic acid, protein A280 and A205, microarray, proteins
 * and labels, and custom methods. The classes share no base type, so common fields such as
 * BeamPath and CuvettePathLength are declared again in each one. CustomMethodSettings holds a
 * CustomMethodParametersInfo, which is the only place one class here refers to another. Values are
 * kept exactly as set, and no member checks range, pairing or consistency.
 */
using System;
using System.Collections.Generic;

namespace Pegasus.Common.Contracts.MeasureEngine
{
    /// <summary>
    /// The settings of a UV-Vis sample measurement.
    /// </summary>
    public class UvWavelengthSettings
    {
        public string BeamPath { get; set; }

        public double CuvettePathLength { get; set; }

        public bool AutomatedPathLengthIsChecked { get; set; }

        public bool UseUVVisAnalyticalWavelength { get; set; }

        /// <summary>
        /// This value is stored whether or not UseUVVisAnalyticalWavelength is true; the class does
        /// not tie the two, so a wavelength can be set while the flag is false.
        /// </summary>
        public double UVVisAnalyticalWavelength { get; set; }

        public bool BaselineCorrectionIsChecked { get; set; }

        public double BaseLineCorrectionWavelength { get; set; }

        /// <summary>
        /// There is no initializer, so this list is null until it is assigned; a new instance
        /// carries no wavelengths at all, not an empty list.
        /// </summary>
        public List<double> WaveLengthList { get; set; }
    }

    /// <summary>
    /// The settings of a nucleic acid sample measurement.
    /// </summary>
    public class NucleicAcidSettings
    {
        public string SearchableAppName { get; set; }

        public string BeamPath { get; set; }

        public double CuvettePathLength { get; set; }

        public bool BaselineCorrectionIsChecked { get; set; }

        public double BaseLineCorrectionWavelength { get; set; }

        public string OligoSequence { get; set; }

        public string Species { get; set; }

        /// <summary>
        /// Like the other DynamicColumns lists in this file, this starts as null rather than empty,
        /// so readers need to assign it or check it for null.
        /// </summary>
        public List<string> DynamicColumns { get; set; }

        public double Factor { get; set; }
    }

    /// <summary>
    /// The settings of a protein A280 sample measurement.
    /// </summary>
    public class ProteinA280Settings
    {
        public string SearchableAppName { get; set; }

        public string SampleType { get; set; }

        public string BeamPath { get; set; }

        public double CuvettePathLength { get; set; }

        public bool BaselineCorrectionIsChecked { get; set; }

        public double BaseLineCorrectionWavelength { get; set; }

        /// <summary>
        /// ExtCoef, E1000 and MW are held as strings, not numbers, so whatever text is set is kept
        /// without parsing or validation.
        /// </summary>
        public string ExtCoef { get; set; }

        public string E1000 { get; set; }

        public string MW { get; set; }

        public string CustomProteinName { get; set; }

        public List<string> DynamicColumns { get; set; }
    }

    /// <summary>
    /// The settings of a protein A205 sample measurement.
    /// </summary>
    public class ProteinA205Settings
    {
        public string SearchableAppName { get; set; }

        public string SampleType { get; set; }

        public string BeamPath { get; set; }

        public double CuvettePathLength { get; set; }

        public bool BaselineCorrectionIsChecked { get; set; }

        public double BaseLineCorrectionWavelength { get; set; }

        public string ExtCoef { get; set; }

        public List<string> DynamicColumns { get; set; }
    }

    /// <summary>
    /// The settings of a microarray sample measurement.
    /// </summary>
    public class MicroArraySettings
    {
        public string SearchableAppName { get; set; }

        public string SampleType { get; set; }

        public string BeamPath { get; set; }

        public double CuvettePathLength { get; set; }

        public string ExtCoef { get; set; }

        /// <summary>
        /// Microarray and proteins-and-labels settings name their correction
        /// IsAnalysisCorrectionChecked and AnalysisCorrectionWavelength, while the other classes
        /// use BaselineCorrectionIsChecked and BaseLineCorrectionWavelength; because the names
        /// differ, a copy that matches properties by name will not carry these values across.
        /// </summary>
        public bool IsAnalysisCorrectionChecked { get; set; }

        public double AnalysisCorrectionWavelength { get; set; }

        public string OligoSequence { get; set; }

        public List<string> DynamicColumns { get; set; }
    }

    /// <summary>
    /// The settings of a proteins and labels sample measurement.
    /// </summary>
    public class ProteinsAndLabelsSettings
    {
        public string SearchableAppName { get; set; }

        public string SampleType { get; set; }

        public string BeamPath { get; set; }

        public double CuvettePathLength { get; set; }

        public bool IsAnalysisCorrectionChecked { get; set; }

        public double AnalysisCorrectionWavelength { get; set; }

        public string ExtCoef { get; set; }

        public string E1000 { get; set; }

        public string MW { get; set; }

        public string Dye1 { get; set; }

        public string Dye2 { get; set; }

        /// <summary>
        /// This is a plain flag with no linked value; it sits beside Dye1 and Dye2, but nothing
        /// here requires either dye to be set.
        /// </summary>
        public bool IsSlopingDyeCorrectionChecked { get; set; }

        public string CustomProteinName { get; set; }

        public List<string> DynamicColumns { get; set; }
    }

    /// <summary>
    /// A chemometric method: its measurement range and pathlength choices.
    /// </summary>
    public class ChemometricMethod
    {
        /// <summary>
        /// The start and end wavelengths are independent doubles, and nothing ensures that the
        /// start is below the end.
        /// </summary>
        public double MeasurementStartWavelength { get; set; }

        public double MeasurementEndWavelength { get; set; }

        public bool AutoPathlength { get; set; }

        public bool AnalyticalWavelengthChecked { get; set; }

        public double AnalyticalWavelength { get; set; }
    }

    /// <summary>
    /// The settings of a custom method sample measurement.
    /// </summary>
    public class CustomMethodSettings
    {
        public CustomMethodParametersInfo MethodParamInfo { get; set; }

        public string BeamPath { get; set; }

        public double CuvettePathLength { get; set; }

        public string MethodCreator { get; set; }

        public DateTime MethodCreateDate { get; set; }

        /// <summary>
        /// IsStandardMethod, IsStandard and IsSample are three separate flags, so any mix of them
        /// can be stored, including all true or all false.
        /// </summary>
        public bool IsStandardMethod { get; set; }

        public bool IsStandard { get; set; }

        public bool IsSample { get; set; }

        /// <summary>
        /// This defaults to 0 on a new instance, and nothing here marks whether it has been set.
        /// </summary>
        public int LastCalibrationIndex { get; set; }

        public int CurrentLoadStandardId { get; set; }
    }

    /// <summary>
    /// The parameters of a custom method.
    /// </summary>
    public class CustomMethodParametersInfo
    {
        /// <summary>
        /// This list is null until assigned; its entries are bare doubles, with no link to standard
        /// ids and no ordering rule enforced here.
        /// </summary>
        public List<double> StandardList { get; set; }

        public bool IsStandardCurveMethod { get; set; }

        public bool AutoPathlength { get; set; }

        public bool AnalysisWavelengthSelected { get; set; }

        public double AnalysisWavelength { get; set; }

        public double MeasurementStartWavelength { get; set; }

        public double MeasurementEndWavelength { get; set; }

        public bool BaselineCorrection { get; set; }

        public double BaselineWavelength { get; set; }
    }
}
