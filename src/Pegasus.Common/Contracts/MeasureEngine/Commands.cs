using System;
using DataStorage.SharedObjects;
using Pegasus.Common.Contracts.BaseDefinitions;

namespace Pegasus.Common.Contracts.MeasureEngine
{
    /// <summary>
    /// Initializes the instrument.
    /// </summary>
    public interface IInstrumentInitCommand : IUserCommand
    {
    }

    /// <summary>
    /// Measures a UV-Vis blank.
    /// </summary>
    public interface IBlankMeasurementCommand : IUserCommand
    {
        string BeamPath { get; }

        double CuvettePathLength { get; }
    }

    /// <summary>
    /// Measures a UV-Vis sample.
    /// </summary>
    public interface ISampleMeasurementCommand : ISampleUserCommand
    {
        UvWavelengthSettings UvVisSettings { get; }
    }

    /// <summary>
    /// Measures a nucleic acid blank.
    /// </summary>
    public interface INucleicAcidBlankMeasureCommand : IUserCommand
    {
        string SearchableAppName { get; }

        string BeamPath { get; }

        double CuvettePathLength { get; }
    }

    /// <summary>
    /// Measures a nucleic acid sample.
    /// </summary>
    public interface INucleicAcidSampleMeasureCommand : ISampleUserCommand
    {
        NucleicAcidSettings NucleicAcidSettings { get; }
    }

    /// <summary>
    /// Measures a protein A280 blank.
    /// </summary>
    public interface IProteinA280BlankMeasureCommand : IUserCommand
    {
        string SearchableAppName { get; }

        string SampleType { get; }

        string BeamPath { get; }

        double CuvettePathLength { get; }
    }

    /// <summary>
    /// Measures a protein A280 sample.
    /// </summary>
    public interface IProteinA280SampleMeasureCommand : ISampleUserCommand
    {
        ProteinA280Settings ProteinA280AcidSettings { get; }
    }

    /// <summary>
    /// Measures a protein A205 blank.
    /// </summary>
    public interface IProteinA205BlankMeasureCommand : IUserCommand
    {
        string SearchableAppName { get; }

        string SampleType { get; }

        string BeamPath { get; }

        double CuvettePathLength { get; }
    }

    /// <summary>
    /// Measures a protein A205 sample.
    /// </summary>
    public interface IProteinA205SampleMeasureCommand : ISampleUserCommand
    {
        ProteinA205Settings ProteinA205AcidSettings { get; }
    }

    /// <summary>
    /// Measures a microarray blank.
    /// </summary>
    public interface IMicroArrayBlankMeasureCommand : IUserCommand
    {
        string SearchableAppName { get; }

        string SampleType { get; }

        string BeamPath { get; }

        double CuvettePathLength { get; }
    }

    /// <summary>
    /// Measures a microarray sample.
    /// </summary>
    public interface IMicroArraySampleMeasureCommand : ISampleUserCommand
    {
        MicroArraySettings MicroArraySettings { get; }
    }

    /// <summary>
    /// Measures a proteins and labels blank.
    /// </summary>
    public interface IProteinsAndLabelsBlankMeasureCommand : IUserCommand
    {
        string SearchableAppName { get; }

        string SampleType { get; }

        string BeamPath { get; }

        double CuvettePathLength { get; }
    }

    /// <summary>
    /// Measures a proteins and labels sample.
    /// </summary>
    public interface IProteinsAndLabelsSampleMeasureCommand : ISampleUserCommand
    {
        ProteinsAndLabelsSettings ProteinsAndLabelsSettings { get; }
    }

    /// <summary>
    /// Measures a colorimetrics blank, into an existing experiment when ExperimentId is set.
    /// </summary>
    public interface IColorimetricBlankMeasureCommand : IUserCommand
    {
        string SearchableAppName { get; }

        string SampleType { get; }

        string BeamPath { get; }

        double CuvettePathLength { get; }

        Guid ExperimentId { get; }
    }

    /// <summary>
    /// Measures a colorimetrics sample or standard.
    /// </summary>
    public interface IColorimetricsSampleMeasureCommand : ISampleUserCommand
    {
        ColorimetricsSettings ColorimetricsSettings { get; }
    }

    /// <summary>
    /// Measures a chemometric blank over a wavelength range.
    /// </summary>
    public interface IChemometricBlankMeasureCommand : IUserCommand
    {
        double StartWavelength { get; }

        double EndWavelength { get; }

        string BeamPath { get; }

        double CuvettePathLength { get; }
    }

    /// <summary>
    /// Measures a chemometric sample.
    /// </summary>
    public interface IChemometricSampleMeasureCommand : ISampleUserCommand
    {
        ChemometricMethod ChemometricMethod { get; }

        string BeamPath { get; }

        double CuvettePathLength { get; }
    }

    /// <summary>
    /// Measures a custom method blank over a wavelength range.
    /// </summary>
    public interface ICustomMethodBlankMeasureCommand : IUserCommand
    {
        bool IsStandardMethod { get; }

        double StartWavelength { get; }

        double EndWavelength { get; }

        string BeamPath { get; }

        double CuvettePathLength { get; }
    }

    /// <summary>
    /// Measures a custom method sample or standard.
    /// </summary>
    public interface ICustomMethodSampleMeasureCommand : ISampleUserCommand
    {
        CustomMethodSettings CustomMethodSettings { get; }
    }

    /// <summary>
    /// Measures the blank of a performance verification.
    /// </summary>
    public interface IPVBlankMeasurementCommand : IUserCommand
    {
        double CalTargetAbs260WL { get; }

        double CalTargetAbs302WL { get; }
    }

    /// <summary>
    /// Measures the sample of a performance verification.
    /// </summary>
    public interface IPVSampleMeasurementCommand : ISampleUserCommand
    {
        double CalTargetAbs260WL { get; }

        double CalTargetAbs302WL { get; }
    }

    /// <summary>
    /// Checks the lamp intensity on a beam path.
    /// </summary>
    public interface IIntensityCheckMeasureCommand : IUserCommand
    {
        Guid ExperimentId { get; }

        string BeamPath { get; }
    }

    /// <summary>
    /// Checks the pedestal camera image.
    /// </summary>
    public interface IImageCheckMeasureCommand : IUserCommand
    {
        Guid ExperimentId { get; }
    }

    /// <summary>
    /// Recalibrates the pedestal camera image.
    /// </summary>
    public interface IImageRecalibrationCommand : IUserCommand
    {
    }
}
