/*
 * Holds fixed lookup tables that tie each application type to its chart defaults: display
 * wavelength range, analysis wavelength, and intensity and absorbance smoothing window sizes. The
 * string constants here serve as the vocabulary for pipeline and application names. The static
 * constructor fills every table once, before the class is first used. GetTypeFromString turns a
 * free-form application name into an ApplicationType by normalising it with makeKey and looking it
 * up in the private name table. The result can then be used as the key into the other tables.
 */
using System.Collections.Generic;

namespace Pegasus.Backend.Engines.MeasureEngine
{
    /// <summary>
    /// A pair of wavelength bounds, with the upper bound in High and the lower in Low; nothing
    /// checks that High is greater than Low.
    /// </summary>
    public class Range
    {
        /// <summary>
        /// The constructor takes the high bound first, so new Range(350, 220) means High = 350 and
        /// Low = 220.
        /// </summary>
        public Range(double high, double low)
        {
            this.High = high;
            this.Low = low;
        }

        public double High { get; set; }
        public double Low { get; set; }
    }

    /// <summary>
    /// Every member is static and set up in the static constructor, so all callers share the same
    /// dictionaries for the life of the process.
    /// </summary>
    public static class ApplicationSettings
    {
        #region pipelines

        /// <summary>
        /// Pipeline identifiers as plain strings; the last one uses a different naming style from
        /// the others, so match each value exactly rather than by pattern.
        /// </summary>
        public const string Pipeline_InitializeInstrument = "initialization";
        public const string Pipeline_NormalMeasurements = "basicscan";
        public const string Pipeline_CalibrationCheckMeasurements = "diag-calibration-check";
        public const string Pipeline_CuvetteDiagnostics = "diagscan-cv";
        public const string Pipeline_PedestalDiagnostics = "diagscan";
        public const string Pipeline_KineticsMeasurements = "kinetics";
        public const string Pipeline_FixedPathlength = "PedestalDiagFixedPathlengthPipeline";
        #endregion //pipelines

        /// <summary>
        /// Filled with one entry for every ApplicationType member, so indexing it with any defined
        /// enum value finds a Range; the public getter returns this same instance, so changes made
        /// through it are seen by all callers.
        /// </summary>
        private static Dictionary<ApplicationType, Range> _ApplicationRange;

        /// <summary>
        /// default wavelength range to display data in for the given application
        /// </summary>
        public static Dictionary<ApplicationType, Range> RegionOfInterest { get { return _ApplicationRange; } }


        /// <summary>
        /// Holds one analysis wavelength per ApplicationType member, keyed like the range table.
        /// </summary>
        private static Dictionary<ApplicationType, double> _ApplicationAnalysisWavelength;

        /// <summary>
        /// default wavelength to display data at for the given application
        /// </summary>
        public static Dictionary<ApplicationType, double> AnalysisWavelength { get { return _ApplicationAnalysisWavelength; } }


        /// <summary>
        /// Maps a lower-cased, space-free and hyphen-free name to an ApplicationType; only
        /// GetTypeFromString reads it, and more than one name can map to the same type.
        /// </summary>
        private static Dictionary<string, ApplicationType> _ApplicationNames;
        private static Dictionary<ApplicationType, int> _ApplicationIntensitySmoothing;
        private static Dictionary<ApplicationType, int> _ApplicationAbsorbanceSmoothing;

        /// <summary>
        /// used for determining java script chart "counts" smoothing for each specific application, does not apply to analysis,
        /// only used for charting purposes, where -1 is the signal to NOT smooth results.
        /// each app gets it's own defaults which may be overridden by user settings.
        /// </summary>
        public static Dictionary<ApplicationType, int> ApplicationAbsorbanceSmoothing { get { return _ApplicationAbsorbanceSmoothing; } }

        /// <summary>
        /// used for determining java script chart "intensity" smoothing for each specific application, does not apply to analysis,
        /// only used for charting purposes, where -1 is the signal to NOT smooth results.
        /// each app gets it's own defaults which may be overridden by user settings.
        /// </summary>
        public static Dictionary<ApplicationType, int> ApplicationIntensitySmoothing { get { return _ApplicationIntensitySmoothing; } }

        /// <summary>
        /// Category names for sorting; several of them are also keys in the name table once
        /// lower-cased, while the Diagnostics category is not, so it resolves to unknown.
        /// </summary>
        public static class ApplicationMajorTypes
        {
            // major application categories for sorting:
            public const string NUCLEIC_ACID = "NucleicAcid";
            public const string MICROARRAY = "MicroArray";
            public const string PROTEIN_A280 = "ProteinA280";
            public const string PROTEIN_AND_LABELS = "ProteinsAndLabels";
            public const string COLORIMETRICS = "Colorimetrics";
            public const string OD600 = "Od600";
            public const string KINETICS = "Kinetics";
            public const string CUSTOM = "Customs";
            public const string PROTEIN_A205 = "ProteinA205";
            public const string DIAGNOSTICS = "Diagnostics";// handled separately, but is here for completeness
            public const string UVVIS = "UVVis";
            public const string CHEMOMETRIC = "Chemometrics";
        }

        /// <summary>
        /// The first member, unknown, is the enum default (value 0), which is what a failed name
        /// lookup produces.
        /// </summary>
        public enum ApplicationType
        {
            unknown,
            NucleicAcid,
            MicroArray,
            ProteinA280,
            ProteinsAndLabels,
            CellCultures,
            ProteinBCA,
            ProteinBradford,
            ProteinLowry,
            ProteinPierce,
            UvVis,
            Quant,
            Kinetics,
            ProteinA205,
            Chemometric
        }

        /// <summary>
        /// Names for specific methods; only some of them (BCA, Bradford, Lowry, Pierce 660 and
        /// custom-with-standards) are registered in the name table, so the rest resolve to unknown
        /// through GetTypeFromString.
        /// </summary>
        public static class ApplicationTypes
        {
            public const string PROTEIN_LOWRY = "ProteinLowry";
            public const string PROTEIN_BRADFORD = "ProteinBradford";
            public const string PROTEIN_PEIRCE_660 = "ProteinPierce660nm";
            public const string DS_DNA = "dsDNA";
            public const string SS_DNA = "ssDNA";
            public const string RNA = "RNA";
            public const string O_DNA = "oDNA";
            public const string O_RNA = "oRNA";
            public const string CUSTOM_NUCLEIC = "CustomNucleic";
            public const string ABS = "Abs";
            public const string BSA = "Bsa";
            public const string LGG = "LgG";
            public const string LYSOZYME = "Lysozyme";
            public const string OTHER_PROTEIN_EMW = "OtherProteinEmw";
            public const string OTHER_PROTIEN_E1 = "OtherProteinE1";
            public const string PROTEIN_BCA = "ProteinBCA";
            public const string PROTEIN_A205_Method31 = "ProteinA205Method31";
            public const string PROTEIN_A205_MethodScopes = "ProteinA205MethodScopes";
            public const string PROTEIN_A205_MethodOther = "ProteinA205MethodOther";
            public const string DIAGNOSTICS_IC = "DiagnosticsIntensityCheck";
            public const string DIAGNOSTICS_PV = "DiagnosticsPV";
            public const string DIAGNOSTICS_Camera = "DiagnosticsCamera";
            public const string UVVIS = "UVVis";
            public const string CUSTOM_METHOD_WITH_FORMULA = "CustomMethodWithFormula";
            public const string CUSTOM_METHOD_WITH_STANDARDS = "CustomMethodWithStandards";
            public const string CUSTOM_METHOD_ADVANCED_STDCURVE = "CustomMethodWithAdvancedStdCurve";
            public const string CHEMOMETRIC_METHOD = "ChemometricMethod";
            public const string BASICKINETICS = "BasicKinetics";
        }

        /// <summary>
        /// Runs once before any member is first accessed; it fills the four per-type tables with
        /// all 15 enum members, so adding an enum member means adding a line to each table or
        /// indexing with it will throw KeyNotFoundException.
        /// </summary>
        static ApplicationSettings()
        {
            // All five dictionaries must exist before the assignments below, which use the indexer
            // and so add new keys or overwrite existing ones.
            _ApplicationRange = new Dictionary<ApplicationType, Range>();

            _ApplicationAnalysisWavelength = new Dictionary<ApplicationType, double>();

            _ApplicationNames = new Dictionary<string, ApplicationType>();

            _ApplicationIntensitySmoothing = new Dictionary<ApplicationType, int>();

            _ApplicationAbsorbanceSmoothing = new Dictionary<ApplicationType, int>();

            // THESE NEED TO track with the list above
            // 7 OCT 2016, (V1.3) UVVIS no longer supports diagnostic modes
            _ApplicationRange[ApplicationType.unknown] = new Range(850, 190);
            // Each Range is (high, low); for example, NucleicAcid displays 220 to 350, and its
            // analysis wavelength of 260 falls inside that window.
            _ApplicationRange[ApplicationType.NucleicAcid] = new Range(350, 220);
            _ApplicationRange[ApplicationType.MicroArray] = new Range(850, 220);
            _ApplicationRange[ApplicationType.ProteinA280] = new Range(350, 220);// 11 Feb 2015 boost the range from 700 to 350
            _ApplicationRange[ApplicationType.ProteinsAndLabels] = new Range(850, 220);
            _ApplicationRange[ApplicationType.CellCultures] = new Range(700, 250);
            _ApplicationRange[ApplicationType.ProteinBCA] = new Range(750, 450);
            _ApplicationRange[ApplicationType.ProteinBradford] = new Range(750, 575);
            _ApplicationRange[ApplicationType.ProteinLowry] = new Range(750, 400);
            _ApplicationRange[ApplicationType.ProteinPierce] = new Range(750, 550);
            _ApplicationRange[ApplicationType.UvVis] = new Range(850, 190);
            _ApplicationRange[ApplicationType.Quant] = new Range(850, 190);
            _ApplicationRange[ApplicationType.Kinetics] = new Range(850, 190);
            _ApplicationRange[ApplicationType.ProteinA205] = new Range(350, 190);
            _ApplicationRange[ApplicationType.Chemometric] = new Range(850, 190);

            // ANALYSIS WAVELENGTHS
            _ApplicationAnalysisWavelength[ApplicationType.unknown] = 260;
            // Each analysis wavelength lies inside the range set for the same type above; for
            // example, ProteinBCA uses 562 within 450 to 750.
            _ApplicationAnalysisWavelength[ApplicationType.NucleicAcid] = 260;
            _ApplicationAnalysisWavelength[ApplicationType.MicroArray] = 260;
            _ApplicationAnalysisWavelength[ApplicationType.ProteinA280] = 280;
            _ApplicationAnalysisWavelength[ApplicationType.ProteinsAndLabels] = 280;
            _ApplicationAnalysisWavelength[ApplicationType.CellCultures] = 660;
            _ApplicationAnalysisWavelength[ApplicationType.ProteinBCA] = 562;
            _ApplicationAnalysisWavelength[ApplicationType.ProteinBradford] = 595;
            _ApplicationAnalysisWavelength[ApplicationType.ProteinLowry] = 650;
            _ApplicationAnalysisWavelength[ApplicationType.ProteinPierce] = 660;
            _ApplicationAnalysisWavelength[ApplicationType.UvVis] = 260;
            _ApplicationAnalysisWavelength[ApplicationType.Quant] = 260;
            _ApplicationAnalysisWavelength[ApplicationType.Kinetics] = 260;
            _ApplicationAnalysisWavelength[ApplicationType.ProteinA205] = 205;
            _ApplicationAnalysisWavelength[ApplicationType.Chemometric] = 260;

            // ABS WINDOW SIZE WORK
            _ApplicationIntensitySmoothing[ApplicationType.unknown] = 10;
            // Most types use 10, the colorimetric protein assays use 20, Kinetics uses 5, and
            // UvVis uses -1 so that its intensity is not smoothed.
            _ApplicationIntensitySmoothing[ApplicationType.NucleicAcid] = 10;
            _ApplicationIntensitySmoothing[ApplicationType.MicroArray] = 10;
            _ApplicationIntensitySmoothing[ApplicationType.ProteinA280] = 10;
            _ApplicationIntensitySmoothing[ApplicationType.ProteinsAndLabels] = 10;
            _ApplicationIntensitySmoothing[ApplicationType.CellCultures] = 10;
            _ApplicationIntensitySmoothing[ApplicationType.ProteinBCA] = 20;
            _ApplicationIntensitySmoothing[ApplicationType.ProteinBradford] = 20;
            _ApplicationIntensitySmoothing[ApplicationType.ProteinLowry] = 20;
            _ApplicationIntensitySmoothing[ApplicationType.ProteinPierce] = 20;
            _ApplicationIntensitySmoothing[ApplicationType.UvVis] = -1;
            _ApplicationIntensitySmoothing[ApplicationType.Quant] = 10;
            _ApplicationIntensitySmoothing[ApplicationType.Kinetics] = 5;
            _ApplicationIntensitySmoothing[ApplicationType.ProteinA205] = 10;
            _ApplicationIntensitySmoothing[ApplicationType.Chemometric] = 10;

            // COUNTS (PIXELS) WINDOW SIZE WORK
            _ApplicationAbsorbanceSmoothing[ApplicationType.unknown] = -1;
            // UvVis is the only type given a positive window here (7); every other type gets -1.
            _ApplicationAbsorbanceSmoothing[ApplicationType.NucleicAcid] = -1; // 1 November 2013. Removed the pixel smoothing on DNA because they need an accurate 260/280 reading even on
            // diluted samples.  There was some possibility that the smoothing over the 190-350+ curve was causing issues in the 260(ish)/280 ratios.
            _ApplicationAbsorbanceSmoothing[ApplicationType.MicroArray] = -1;
            _ApplicationAbsorbanceSmoothing[ApplicationType.ProteinA280] = -1;
            _ApplicationAbsorbanceSmoothing[ApplicationType.ProteinsAndLabels] = -1;
            _ApplicationAbsorbanceSmoothing[ApplicationType.CellCultures] = -1;
            _ApplicationAbsorbanceSmoothing[ApplicationType.ProteinBCA] = -1;
            _ApplicationAbsorbanceSmoothing[ApplicationType.ProteinBradford] = -1;
            _ApplicationAbsorbanceSmoothing[ApplicationType.ProteinLowry] = -1;
            _ApplicationAbsorbanceSmoothing[ApplicationType.ProteinPierce] = -1;
            _ApplicationAbsorbanceSmoothing[ApplicationType.UvVis] = 7;
            _ApplicationAbsorbanceSmoothing[ApplicationType.Quant] = -1;
            _ApplicationAbsorbanceSmoothing[ApplicationType.Kinetics] = -1;
            _ApplicationAbsorbanceSmoothing[ApplicationType.ProteinA205] = -1;
            _ApplicationAbsorbanceSmoothing[ApplicationType.Chemometric] = -1;


            // Application Names: (stored in MeasurementFileHeader.AppId)
            _ApplicationNames["unknown"] = ApplicationType.unknown;
            // Keys are built with ToLowerInvariant because the dictionary uses the default
            // case-sensitive string comparer, and makeKey lower-cases lookups the same way.
            _ApplicationNames[ApplicationMajorTypes.NUCLEIC_ACID.ToLowerInvariant()] = ApplicationType.NucleicAcid; // NucleicAcid
            _ApplicationNames[ApplicationMajorTypes.MICROARRAY.ToLowerInvariant()] = ApplicationType.MicroArray; // MicroArray
            _ApplicationNames[ApplicationMajorTypes.PROTEIN_A280.ToLowerInvariant()] = ApplicationType.ProteinA280; // ProteinA280
            _ApplicationNames[ApplicationMajorTypes.PROTEIN_AND_LABELS.ToLowerInvariant()] = ApplicationType.ProteinsAndLabels; // ProteinsAndLabels
            // These keys are string literals rather than constants, but they hold the same text as
            // ApplicationMajorTypes.OD600, CUSTOM and CHEMOMETRIC.
            _ApplicationNames["Od600".ToLowerInvariant()] = ApplicationType.CellCultures; // CellCultures
            _ApplicationNames["Customs".ToLowerInvariant()] = ApplicationType.Quant; // Quant or Customs (cannot differentiate which user may have used to create the quant method, but they are now both the same anyway, Quant is deprecated)
            _ApplicationNames["Chemometrics".ToLowerInvariant()] = ApplicationType.Chemometric;
            _ApplicationNames[ApplicationMajorTypes.KINETICS.ToLowerInvariant()] = ApplicationType.Kinetics; // Kinetics
            _ApplicationNames[ApplicationMajorTypes.PROTEIN_A205.ToLowerInvariant()] = ApplicationType.ProteinA205; // ProteinA205

            // The specific protein assay names map to their own enum members, not to a major
            // category.
            _ApplicationNames[ApplicationTypes.PROTEIN_BCA.ToLowerInvariant()] = ApplicationType.ProteinBCA; // ProteinBCA
            _ApplicationNames[ApplicationTypes.PROTEIN_BRADFORD.ToLowerInvariant()] = ApplicationType.ProteinBradford; // ProteinBradford
            _ApplicationNames[ApplicationTypes.PROTEIN_LOWRY.ToLowerInvariant()] = ApplicationType.ProteinLowry; // ProteinLowry
            _ApplicationNames[ApplicationTypes.PROTEIN_PEIRCE_660.ToLowerInvariant()] = ApplicationType.ProteinPierce; // ProteinPeirce or PeirceBCA660

            // Two different names, "customs" and "custommethodwithstandards", both resolve to
            // ApplicationType.Quant.
            _ApplicationNames[ApplicationMajorTypes.UVVIS.ToLowerInvariant()] = ApplicationType.UvVis; // UVVis
            _ApplicationNames[ApplicationTypes.CUSTOM_METHOD_WITH_STANDARDS.ToLowerInvariant()] = ApplicationType.Quant; // CustomMethodWithStandards
        }

        // removes all spaces from the given FREE FORM input string
        // and returns a lower case string that can be used
        // for application name lookups
        private static string makeKey(string freeformKey)
        {
            // Starts as the empty string, so null or empty input produces a key that matches no
            // entry in the name table.
            string key = string.Empty;

            // Written as a comparison with false; it is the same as !string.IsNullOrEmpty.
            if (false == string.IsNullOrEmpty(freeformKey))
            {
                // Removing spaces and hyphens lets forms such as "Protein A280" or "Protein-A280"
                // reduce to the stored key "proteina280"; other separators such as underscores are
                // kept and will not match.
                freeformKey = freeformKey.Replace(" ", string.Empty);
                freeformKey = freeformKey.Replace("-", string.Empty);

                // Lower-casing comes last so that it applies to the string with the separators
                // already removed.
                key = freeformKey.ToLowerInvariant();
            }

            return key;
        }

        /// <summary>
        /// Turns a free-form application name into an ApplicationType, or returns unknown if the
        /// name is not recognised. For example, "Protein BCA" becomes "proteinbca" and resolves to
        /// ProteinBCA, while "Diagnostics" resolves to unknown.
        /// </summary>
        public static ApplicationType GetTypeFromString(string appName)
        {
            // Normalisation must match how the keys were stored in the static constructor; a new
            // name entry with a space or hyphen in its key could never be found.
            string key = makeKey(appName);

            ApplicationType type = ApplicationType.unknown;

            // On a miss, TryGetValue sets type to default(ApplicationType), which is unknown, so
            // the result is unknown whether or not the assignment above is kept; the boolean
            // return is ignored.
            _ApplicationNames.TryGetValue(key, out type);

            // The method never throws for a missing or unrecognised name; the caller has to check
            // for unknown itself.
            return type;
        }
    }
}
