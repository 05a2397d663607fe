/*
 * Builds flat string-to-string settings dictionaries for the basic scan pipeline, with one static
 * method per measurement application, each returning a new dictionary from that application's
 * settings object. Every method writes PipelineName basicscan, an ApplicationName, a start and
 * stop wavelength, a pathlength, smoothing widths looked up in ApplicationSettings by application
 * type, and scaling to an effective pathlength of 10. The methods differ in how they choose the
 * pathlength option and its difference-threshold keys, and in whether and where a one-point
 * baseline is requested. No state is shared between calls, so the methods can be called in any
 * order.
 */
using System.Collections.Generic;
using System.Globalization;
using Pegasus.Common.Contracts.MeasureEngine;
using DataStorage.SharedObjects;

namespace Pegasus.Backend.Engines.MeasureEngine
{
    /// <summary>
    /// This class builds the scan settings that are resused accross multiple scan types.
    /// For example: All methods, including custom, have settings that need to be applied
    /// before the basic scan pipeline runs.
    /// </summary>
    public class MeasureSettingsConfig
    {

        /// <summary>
        /// Serializes chemometrics settings into a dictionary
        /// </summary>
        /// <param name="command">The chemomettrics measurement command</param>
        /// <returns>The serialized settings dictionary</returns>
        public static Dictionary<string, string> GetSerializedChemometricSettings( IChemometricSampleMeasureCommand command )
        {
            //Set up the settings object to store the measurement settings
            Dictionary<string, string> configDict = new Dictionary<string, string>();
            // Resolves the application type that keys the two smoothing lookups below; it is
            // resolved from the same name that is written as ApplicationName.
            ApplicationSettings.ApplicationType appType = ApplicationSettings.GetTypeFromString( "Chemometrics" );
            // Every entry goes in with Add, which throws ArgumentException on a repeated key, so
            // each key must be written on exactly one path through the method.
            configDict.Add( "PipelineName", "basicscan" );

            configDict.Add( "ApplicationName", "Chemometrics" );

            // Chemometrics takes its scan range from the method itself rather than from a
            // region-of-interest table, and formats both ends with the invariant culture so the
            // decimal separator is a period whatever the machine culture.
            configDict.Add( "StartWavelength", command.ChemometricMethod.MeasurementStartWavelength.ToString( CultureInfo.InvariantCulture ) );
            configDict.Add( "StopWavelength", command.ChemometricMethod.MeasurementEndWavelength.ToString( CultureInfo.InvariantCulture ) );
            // Only a beam path that lowercases to cuvette gives a nonzero value: a cuvette path
            // length of 1 becomes 1000 and 0.5 becomes 500, while any other beam path writes 0. A
            // null BeamPath throws on ToLower before anything is returned; every method below
            // applies the same rule.
            configDict.Add( "Pathlength", command.BeamPath.ToLower() == "cuvette" ? ( command.CuvettePathLength * 1000 ).ToString() : "0" );

            configDict.Add( "IntensitySmoothingWidth", ApplicationSettings.ApplicationIntensitySmoothing[appType].ToString() );
            configDict.Add( "AbsorbanceSmoothingWidth", ApplicationSettings.ApplicationAbsorbanceSmoothing[appType].ToString() );

            // Both difference thresholds are written on every chemometrics path, including
            // FixedDifferential, whereas the UV/Vis method writes them only for its two optimizing
            // options.
            configDict.Add( "DiffThreshold", 1.25.ToString() );
            configDict.Add( "DiffThreshold2", 1.0.ToString() );

            configDict.Add( "ScaleMeasurementToPathlength", true.ToString() );
            // Written as the literal text 10.0, while the other methods format the double 10.0
            // with ToString, which gives 10.
            configDict.Add( "EffectivePathlength", "10.0" );
            configDict.Add( "Beampath", command.BeamPath );

            // These three values alone decide the pathlength option below.
            bool autoPathlength = command.ChemometricMethod.AutoPathlength;
            bool analyticalWavelengthChecked = command.ChemometricMethod.AnalyticalWavelengthChecked;
            double analyticalWavelength = command.ChemometricMethod.AnalyticalWavelength;

            //Set Pathlength related quantities
            configDict.Add( "autopathlength", autoPathlength.ToString() );

            // Auto pathlength is tested first, so it wins even when an analytical wavelength is
            // also checked and set.
            if( autoPathlength )
            {
                // Range optimization writes no DiffThresholdLocation for chemometrics.
                configDict.Add( "PathlengthOption", PathlengthOptions.OptimizeByRange.ToString() );
            }
            else if( analyticalWavelengthChecked && analyticalWavelength > 0 )
            {
                // Reached only with auto pathlength off, the analytical wavelength checked and the
                // wavelength above zero; checked with 0 falls through to FixedDifferential.
                configDict.Add( "PathlengthOption", PathlengthOptions.OptimzeBySingleLocation.ToString() );
                // Only this branch writes the location, so a wavelength of 260 gives
                // DiffThresholdLocation 260.
                configDict.Add( "DiffThresholdLocation", analyticalWavelength.ToString() );
            }
            else
            {
                // In the fixed case DiffThresholdLocation is absent from the chemometrics
                // dictionary.
                configDict.Add( "PathlengthOption", PathlengthOptions.FixedDifferential.ToString() );
            }

            // No BaselineRequested or BaselinePt1 key is ever written for chemometrics.
            return configDict;
        }

        /// <summary>
        /// Serializes custom method settings into a dictionary
        /// </summary>
        /// <param name="settings">The custom method settings</param>
        /// <returns>A dictionary containing the serialized settings</returns>
        public static Dictionary<string, string> GetSerializedCustomSettings(CustomMethodSettings settings)
        {
            // Unlike chemometrics, the custom method picks its pathlength option into locals first
            // and writes the keys afterwards.
            Dictionary<string, string> configDict = new Dictionary<string, string>();

            //Pathlength Options defaults
            string pathlengthOption = PathlengthOptions.OptimizeByRange.ToString();
            // PathlengthOption is overwritten on every path below, but DiffThresholdLocation keeps
            // this 0 unless the single-location case applies, so the key is always present for
            // custom methods.
            string diffThresholdLocation = 0.ToString();

            // All the pathlength, wavelength and baseline choices come from the method parameters;
            // only beam path, cuvette length, creator and date are read from the outer settings.
            CustomMethodParametersInfo methodParams = settings.MethodParamInfo;

            // A method counts as ranged only when it has a non-null, non-empty standard list; a
            // null list and an empty list both give false.
            bool rangedMethod = methodParams.StandardList != null && methodParams.StandardList.Count > 0;

            //Customer method configuration
            if( methodParams.AutoPathlength )
            {
                // With auto pathlength on, a selected analysis wavelength forces single-location
                // optimization; without one, single location is still used when the method is
                // neither a standard curve nor ranged. Example: not selected,
                // IsStandardCurveMethod false and three standards makes rangedMethod true, so the
                // else branch picks OptimizeByRange.
                if( methodParams.AnalysisWavelengthSelected || ( !methodParams.IsStandardCurveMethod && !rangedMethod ) )
                {
                    //set up to use this analysis wavelength.
                    pathlengthOption        = PathlengthOptions.OptimzeBySingleLocation.ToString();
                    // Formatted with the current culture, unlike the invariant formatting of the
                    // chemometrics wavelengths.
                    diffThresholdLocation   = methodParams.AnalysisWavelength.ToString();
                }
                else
                {
                    // A standard-curve or ranged method without a selected analysis wavelength
                    // optimizes over the range, keeping DiffThresholdLocation at 0.
                    pathlengthOption = PathlengthOptions.OptimizeByRange.ToString();
                }
            }
            else
            {
                // Without auto pathlength the option is FixedDifferential whatever the wavelength
                // flags say.
                pathlengthOption = PathlengthOptions.FixedDifferential.ToString();
            }

            ApplicationSettings.ApplicationType appType = ApplicationSettings.GetTypeFromString( "Customs" );

            // The key writes start here, after the option has been decided, so each key is added
            // exactly once.
            configDict.Add( "PipelineName", "basicscan" );
            configDict.Add( "ApplicationName", "Customs" );

            // Custom methods take their scan range from the method parameters, not from the
            // RegionOfInterest table used by the other non-chemometrics methods.
            configDict.Add( "StartWavelength", methodParams.MeasurementStartWavelength.ToString() );
            configDict.Add( "StopWavelength", methodParams.MeasurementEndWavelength.ToString() );
            configDict.Add( "Pathlength", settings.BeamPath.ToLower() == "cuvette" ? ( settings.CuvettePathLength * 1000 ).ToString() : "0" );

            configDict.Add( "IntensitySmoothingWidth", ApplicationSettings.ApplicationIntensitySmoothing[appType].ToString() );
            configDict.Add( "AbsorbanceSmoothingWidth", ApplicationSettings.ApplicationAbsorbanceSmoothing[appType].ToString() );

            // No autopathlength key is written for custom methods; the choice is carried only by
            // PathlengthOption.
            configDict.Add( "PathlengthOption", pathlengthOption );
            configDict.Add( "DiffThreshold", 1.25.ToString() );
            configDict.Add( "DiffThreshold2", 1.0.ToString() );

            configDict.Add( "DiffThresholdLocation", diffThresholdLocation);
            configDict.Add( "ScaleMeasurementToPathlength", true.ToString() );
            configDict.Add( "EffectivePathlength", 10.0.ToString() );
            configDict.Add( "Beampath", settings.BeamPath );
            // Custom methods are the only ones that record the method creator and creation date.
            configDict.Add( "MethodCreator", settings.MethodCreator );
            // Formatted with the current culture, so the written text depends on the machine's
            // date settings.
            configDict.Add( "MethodCreateDate", settings.MethodCreateDate.ToString( CultureInfo.CurrentCulture ) );

            bool enableBaseline = methodParams.BaselineCorrection;
            double baselineWavelength = methodParams.BaselineWavelength;

            // When baseline correction is on a single point is requested, e.g. a baseline
            // wavelength of 340 gives BaselinePt1 340; when off, BaselineRequested is None and no
            // BaselinePt1 key exists.
            if( enableBaseline )
            {
                configDict.Add( "BaselineRequested", BaselineType.OnePoint.ToString() );
                configDict.Add( "BaselinePt1", baselineWavelength.ToString() );
            }
            else
            {
                configDict.Add( "BaselineRequested", BaselineType.None.ToString() );
            }

            return configDict;
        }

        /// <summary>
        /// Serializes UV/Vis settings into a dictionary
        /// </summary>
        /// <param name="settings">The generic UV/Vis settings</param>
        /// <returns>A dictionary containing the serializedsettings</returns>
        public static Dictionary<string, string> GetSerializedUvVisSettings( UvWavelengthSettings settings )
        {
            Dictionary<string, string> configDict = new Dictionary<string, string>();

            ApplicationSettings.ApplicationType appType = ApplicationSettings.GetTypeFromString( "UVVis" );

            configDict.Add( "PipelineName", "basicscan" );
            configDict.Add( "ApplicationName", "UVVis" );

            // The scan range comes from the UVVis entry of the RegionOfInterest table, so the
            // settings object has no say over start and stop wavelengths.
            Range roi = ApplicationSettings.RegionOfInterest[appType];

            configDict.Add( "StartWavelength", roi.Low.ToString() );
            configDict.Add( "StopWavelength", roi.High.ToString() );
            configDict.Add( "Pathlength", settings.BeamPath.ToLower() == "cuvette" ? ( settings.CuvettePathLength * 1000 ).ToString() : "0" );

            configDict.Add( "IntensitySmoothingWidth", ApplicationSettings.ApplicationIntensitySmoothing[appType].ToString() );
            configDict.Add( "AbsorbanceSmoothingWidth", ApplicationSettings.ApplicationAbsorbanceSmoothing[appType].ToString() );

            // These three values decide the pathlength option with the same precedence as
            // chemometrics: auto pathlength first, then a checked analytical wavelength above
            // zero, then FixedDifferential.
            bool autoPathlength = settings.AutomatedPathLengthIsChecked;
            bool analyticalWavelengthChecked = settings.UseUVVisAnalyticalWavelength;
            double analyticalWavelength = settings.UVVisAnalyticalWavelength;

            //Set Pathlength related quantities
            configDict.Add( "autopathlength", autoPathlength.ToString() );

            if( autoPathlength )
            {
                // Unlike chemometrics, the difference thresholds are written inside each
                // optimizing branch rather than once up front.
                configDict.Add( "PathlengthOption", PathlengthOptions.OptimizeByRange.ToString() );
                configDict.Add( "DiffThreshold", 1.25.ToString() );
                configDict.Add( "DiffThreshold2", 1.0.ToString() );
                // Range optimization here still writes a fixed DiffThresholdLocation of 220.
                configDict.Add( "DiffThresholdLocation", 220.ToString() );

            }
            else if( analyticalWavelengthChecked && analyticalWavelength > 0 )
            {
                // Checked with a wavelength of 0 or below does not reach this branch and falls
                // through to FixedDifferential.
                configDict.Add( "PathlengthOption", PathlengthOptions.OptimzeBySingleLocation.ToString() );
                configDict.Add( "DiffThresholdLocation", analyticalWavelength.ToString() );
                configDict.Add( "DiffThreshold", 1.25.ToString() );
                configDict.Add( "DiffThreshold2", 1.0.ToString() );
            }
            else
            {
                // In the fixed case none of DiffThreshold, DiffThreshold2 or DiffThresholdLocation
                // is written, so a reader of the dictionary must cope with their absence.
                configDict.Add( "PathlengthOption", PathlengthOptions.FixedDifferential.ToString() );
            }

            configDict.Add( "ScaleMeasurementToPathlength", true.ToString() );
            configDict.Add( "EffectivePathlength", 10.0.ToString() );
            configDict.Add( "Beampath", settings.BeamPath );

            // Baseline follows the same rule as custom methods, driven here by the checkbox and
            // wavelength on the UV/Vis settings.
            bool enableBaseline = settings.BaselineCorrectionIsChecked;
            double baselineWavelength = settings.BaseLineCorrectionWavelength;

            if( enableBaseline )
            {
                configDict.Add( "BaselineRequested", BaselineType.OnePoint.ToString() );
                configDict.Add( "BaselinePt1", baselineWavelength.ToString() );
            }
            else
            {
                configDict.Add( "BaselineRequested", BaselineType.None.ToString() );
            }

            return configDict;
        }

        /// <summary>
        /// Serializes Nucleic Acid settings into a dictionary
        /// </summary>
        /// <param name="settings">The nucleic acid settings</param>
        /// <returns>A dictionary containing the serializedsettings</returns>
        public static Dictionary<string, string> GetSerializedNucleicAcidSettings( NucleicAcidSettings settings )
        {
            Dictionary<string, string> configDict = new Dictionary<string, string>();

            // Nucleic acid takes its scan range and its threshold location from the
            // per-application tables keyed by this type.
            ApplicationSettings.ApplicationType appType = ApplicationSettings.GetTypeFromString( "NucleicAcid" );

            configDict.Add( "PipelineName", "basicscan" );
            configDict.Add( "ApplicationName", "NucleicAcid" );

            Range roi = ApplicationSettings.RegionOfInterest[appType];

            configDict.Add( "StartWavelength", roi.Low.ToString() );
            configDict.Add( "StopWavelength", roi.High.ToString() );
            // Nucleic acid always optimizes at a single location; nothing on the settings object
            // changes the pathlength option.
            configDict.Add( "PathlengthOption", PathlengthOptions.OptimzeBySingleLocation.ToString() );
            configDict.Add( "Pathlength", settings.BeamPath.ToLower() == "cuvette" ? ( settings.CuvettePathLength * 1000 ).ToString() : "0" );

            configDict.Add( "IntensitySmoothingWidth", ApplicationSettings.ApplicationIntensitySmoothing[appType].ToString() );
            configDict.Add( "AbsorbanceSmoothingWidth", ApplicationSettings.ApplicationAbsorbanceSmoothing[appType].ToString() );

            //Needed for optimizeBySingleLocationPathlength selection
            configDict.Add( "DiffThresholdLocation", ApplicationSettings.AnalysisWavelength[appType].ToString() );
            // The location comes from the AnalysisWavelength table for this application; only
            // DiffThreshold is written here, DiffThreshold2 never is.
            configDict.Add( "DiffThreshold", 1.25.ToString() );
            configDict.Add( "Beampath", settings.BeamPath );

            configDict.Add( "ScaleMeasurementToPathlength", true.ToString() );
            configDict.Add( "EffectivePathlength", 10.0.ToString() );

            bool enableBaseline = settings.BaselineCorrectionIsChecked;
            double baselineWavelength = settings.BaseLineCorrectionWavelength;

            // When on, one baseline point at the settings wavelength is requested; when off, only
            // BaselineRequested None is written.
            if( enableBaseline )
            {
                configDict.Add( "BaselineRequested", BaselineType.OnePoint.ToString() );
                configDict.Add( "BaselinePt1", baselineWavelength.ToString() );
            }
            else
            {
                configDict.Add( "BaselineRequested", BaselineType.None.ToString() );
            }

            return configDict;
        }

        /// <summary>
        /// Serializes Protein A280 settings into a dictionary
        /// </summary>
        /// <param name="settings">The protein A280 settings</param>
        /// <returns>A dictionary containing the serializedsettings</returns>
        public static Dictionary<string, string> GetSerializedProteinA280Settings( ProteinA280Settings settings )
        {
            Dictionary<string, string> configDict = new Dictionary<string, string>();

            ApplicationSettings.ApplicationType appType = ApplicationSettings.GetTypeFromString( "ProteinA280" );

            configDict.Add( "PipelineName", "basicscan" );
            configDict.Add( "ApplicationName", "ProteinA280" );

            // Protein A280 reads its scan range from the same table as the other fixed-range
            // applications, keyed by its own type.
            Range roi = ApplicationSettings.RegionOfInterest[appType];

            configDict.Add( "StartWavelength", roi.Low.ToString() );
            configDict.Add( "StopWavelength", roi.High.ToString() );
            // Like nucleic acid, Protein A280 always optimizes at a single location, with no user
            // choice.
            configDict.Add( "PathlengthOption", PathlengthOptions.OptimzeBySingleLocation.ToString() );
            configDict.Add( "Pathlength", settings.BeamPath.ToLower() == "cuvette" ? ( settings.CuvettePathLength * 1000 ).ToString() : "0" );

            configDict.Add( "IntensitySmoothingWidth", ApplicationSettings.ApplicationIntensitySmoothing[appType].ToString() );
            configDict.Add( "AbsorbanceSmoothingWidth", ApplicationSettings.ApplicationAbsorbanceSmoothing[appType].ToString() );

            //Needed for optimizeBySingleLocationPathlength selection
            configDict.Add( "DiffThresholdLocation", ApplicationSettings.AnalysisWavelength[appType].ToString() );
            // The location is the table's analysis wavelength for this type, and only the first
            // difference threshold is set.
            configDict.Add( "DiffThreshold", 1.25.ToString() );
            configDict.Add( "Beampath", settings.BeamPath );

            configDict.Add( "ScaleMeasurementToPathlength", true.ToString() );
            configDict.Add( "EffectivePathlength", 10.0.ToString() );

            bool enableBaseline = settings.BaselineCorrectionIsChecked;
            double baselineWavelength = settings.BaseLineCorrectionWavelength;

            // Baseline handling matches nucleic acid: one point at the settings wavelength when
            // checked, None otherwise.
            if( enableBaseline )
            {
                configDict.Add( "BaselineRequested", BaselineType.OnePoint.ToString() );
                configDict.Add( "BaselinePt1", baselineWavelength.ToString() );
            }
            else
            {
                configDict.Add( "BaselineRequested", BaselineType.None.ToString() );
            }

            return configDict;
        }

        /// <summary>
        /// Serializes Protein A205 settings into a dictionary
        /// </summary>
        /// <param name="settings">The protein A205 settings</param>
        /// <returns>A dictionary containing the serializedsettings</returns>
        public static Dictionary<string, string> GetSerializedProteinA205Settings( ProteinA205Settings settings )
        {
            Dictionary<string, string> configDict = new Dictionary<string, string>();

            ApplicationSettings.ApplicationType appType = ApplicationSettings.GetTypeFromString( "ProteinA205" );

            configDict.Add( "PipelineName", "basicscan" );
            configDict.Add( "ApplicationName", "ProteinA205" );

            // Protein A205 reads its scan range from the same table, keyed by its own type.
            Range roi = ApplicationSettings.RegionOfInterest[appType];

            configDict.Add( "StartWavelength", roi.Low.ToString() );
            configDict.Add( "StopWavelength", roi.High.ToString() );
            // Protein A205 also always optimizes at a single location, so its settings carry no
            // pathlength choice.
            configDict.Add( "PathlengthOption", PathlengthOptions.OptimzeBySingleLocation.ToString() );
            configDict.Add( "Pathlength", settings.BeamPath.ToLower() == "cuvette" ? ( settings.CuvettePathLength * 1000 ).ToString() : "0" );

            configDict.Add( "IntensitySmoothingWidth", ApplicationSettings.ApplicationIntensitySmoothing[appType].ToString() );
            configDict.Add( "AbsorbanceSmoothingWidth", ApplicationSettings.ApplicationAbsorbanceSmoothing[appType].ToString() );

            //Needed for optimizeBySingleLocationPathlength selection
            configDict.Add( "DiffThresholdLocation", ApplicationSettings.AnalysisWavelength[appType].ToString() );
            // The location is the table's analysis wavelength for this type; DiffThreshold2 is not
            // written.
            configDict.Add( "DiffThreshold", 1.25.ToString() );
            configDict.Add( "Beampath", settings.BeamPath );

            configDict.Add( "ScaleMeasurementToPathlength", true.ToString() );
            configDict.Add( "EffectivePathlength", 10.0.ToString() );

            bool enableBaseline = settings.BaselineCorrectionIsChecked;
            double baselineWavelength = settings.BaseLineCorrectionWavelength;

            // Same baseline rule as the other protein and nucleic acid methods.
            if( enableBaseline )
            {
                configDict.Add( "BaselineRequested", BaselineType.OnePoint.ToString() );
                configDict.Add( "BaselinePt1", baselineWavelength.ToString() );
            }
            else
            {
                configDict.Add( "BaselineRequested", BaselineType.None.ToString() );
            }

            return configDict;
        }

        /// <summary>
        /// Serializes MicroArray settings into a dictionary
        /// </summary>
        /// <param name="settings">The micro array settings</param>
        /// <returns>A dictionary containing the serializedsettings</returns>
        public static Dictionary<string, string> GetSerializedMicroArraySettings( MicroArraySettings settings )
        {
            Dictionary<string, string> configDict = new Dictionary<string, string>();

            ApplicationSettings.ApplicationType appType = ApplicationSettings.GetTypeFromString( "MicroArray" );

            configDict.Add( "PipelineName", "basicscan" );
            configDict.Add( "ApplicationName", "MicroArray" );

            Range roi = ApplicationSettings.RegionOfInterest[appType];

            configDict.Add( "StartWavelength", roi.Low.ToString() );
            configDict.Add( "StopWavelength", roi.High.ToString() );
            // Micro array always uses FixedDifferential, whatever is on the settings object.
            configDict.Add( "PathlengthOption", PathlengthOptions.FixedDifferential.ToString() );
            configDict.Add( "Pathlength", settings.BeamPath.ToLower() == "cuvette" ? ( settings.CuvettePathLength * 1000 ).ToString() : "0" );

            configDict.Add( "IntensitySmoothingWidth", ApplicationSettings.ApplicationIntensitySmoothing[appType].ToString() );
            configDict.Add( "AbsorbanceSmoothingWidth", ApplicationSettings.ApplicationAbsorbanceSmoothing[appType].ToString() );

            // With FixedDifferential the location is written as -1 and the threshold as 0, instead
            // of being left out as in the UV/Vis fixed case.
            configDict.Add( "DiffThresholdLocation", (-1).ToString() );
            configDict.Add( "DiffThreshold", 0.ToString() );
            configDict.Add( "Beampath", settings.BeamPath );

            configDict.Add( "ScaleMeasurementToPathlength", true.ToString() );
            configDict.Add( "EffectivePathlength", 10.0.ToString() );

            // A one-point baseline at 850 is always requested; no baseline option is read from the
            // settings object.
            configDict.Add( "BaselineRequested", BaselineType.OnePoint.ToString() );
            configDict.Add( "BaselinePt1", 850.ToString() );

            return configDict;
        }

        /// <summary>
        /// Serializes Proteins and Labels settings into a dictionary
        /// </summary>
        /// <param name="proteinsAndLabelsSettings">The proteins and labels settings</param>
        /// <returns>A dictionary containing the serializedsettings</returns>
        internal static Dictionary<string, string> GetSerializedProteinsLabelsSettings(ProteinsAndLabelsSettings proteinsAndLabelsSettings)
        {
            Dictionary<string, string> configDict = new Dictionary<string, string>();

            ApplicationSettings.ApplicationType appType = ApplicationSettings.GetTypeFromString( "ProteinsAndLabels" );

            configDict.Add( "PipelineName", "basicscan" );
            configDict.Add( "ApplicationName", "ProteinsAndLabels" );

            Range roi = ApplicationSettings.RegionOfInterest[appType];

            configDict.Add( "StartWavelength", roi.Low.ToString() );
            configDict.Add( "StopWavelength", roi.High.ToString() );
            // Proteins and labels also always uses FixedDifferential, with no user choice.
            configDict.Add( "PathlengthOption", PathlengthOptions.FixedDifferential.ToString() );
            configDict.Add( "Pathlength", proteinsAndLabelsSettings.BeamPath.ToLower() == "cuvette" ? ( proteinsAndLabelsSettings.CuvettePathLength * 1000 ).ToString() : "0" );

            configDict.Add( "IntensitySmoothingWidth", ApplicationSettings.ApplicationIntensitySmoothing[appType].ToString() );
            configDict.Add( "AbsorbanceSmoothingWidth", ApplicationSettings.ApplicationAbsorbanceSmoothing[appType].ToString() );

            // Same placeholder pair as micro array: location -1 and threshold 0.
            configDict.Add( "DiffThresholdLocation", (-1).ToString() );
            configDict.Add( "DiffThreshold", 0.ToString() );
            configDict.Add( "Beampath", proteinsAndLabelsSettings.BeamPath );

            configDict.Add( "ScaleMeasurementToPathlength", true.ToString() );
            configDict.Add( "EffectivePathlength", 10.0.ToString() );

            // Always a one-point baseline at 850, matching micro array.
            configDict.Add( "BaselineRequested", BaselineType.OnePoint.ToString() );
            configDict.Add( "BaselinePt1", 850.ToString() );

            return configDict;
        }

        /// <summary>
        /// Serializes Colorimetrics settings into a dictionary
        /// </summary>
        /// <param name="settings">The colorimetrics settings</param>
        /// <returns>A dictionary containing the serializedsettings</returns>
        public static Dictionary<string, string> GetSerializedColorimetricsSettings(ColorimetricsSettings settings)
        {
            Dictionary<string, string> configDict = new Dictionary<string, string>();

            // The application type comes from SearchableAppName, so the region of interest and
            // smoothing widths vary with the settings, while ApplicationName below is always
            // Colorimetrics.
            ApplicationSettings.ApplicationType appType = ApplicationSettings.GetTypeFromString( settings.SearchableAppName );

            configDict.Add( "PipelineName", "basicscan" );
            configDict.Add( "ApplicationName", "Colorimetrics" );

            Range roi = ApplicationSettings.RegionOfInterest[appType];

            configDict.Add( "StartWavelength", roi.Low.ToString() );
            configDict.Add( "StopWavelength", roi.High.ToString() );
            // Fixed differential, with the same -1 location and 0 threshold placeholders as micro
            // array.
            configDict.Add( "PathlengthOption", PathlengthOptions.FixedDifferential.ToString() );
            configDict.Add( "Pathlength", settings.BeamPath.ToLower() == "cuvette" ? ( settings.CuvettePathLength * 1000 ).ToString() : "0" );

            configDict.Add( "IntensitySmoothingWidth", ApplicationSettings.ApplicationIntensitySmoothing[appType].ToString() );
            configDict.Add( "AbsorbanceSmoothingWidth", ApplicationSettings.ApplicationAbsorbanceSmoothing[appType].ToString() );

            configDict.Add( "DiffThresholdLocation", (-1).ToString() );
            configDict.Add( "DiffThreshold", 0.ToString() );
            configDict.Add( "Beampath", settings.BeamPath );

            configDict.Add( "ScaleMeasurementToPathlength", true.ToString() );
            configDict.Add( "EffectivePathlength", 10.0.ToString() );

            configDict.Add( "BaselineRequested", BaselineType.OnePoint.ToString() );
            // Colorimetrics puts its fixed baseline point at 750, not the 850 used by micro array
            // and proteins and labels.
            configDict.Add( "BaselinePt1", 750.ToString() );

            return configDict;
        }
    }
}
