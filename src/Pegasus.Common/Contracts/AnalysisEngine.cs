using System;
using System.Collections.Generic;
using DataStorage.SharedObjects;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;

namespace Pegasus.Common.Contracts.AnalysisEngine
{
    #region Nucleic acid

    /// <summary>
    /// Asks the analysis engine to quantify a nucleic acid sample.
    /// </summary>
    public interface INucleicAcidQuantificationRequestCommand : IMessage
    {
        MeasurementTO MeasurementTO { get; }

        double Factor { get; }
    }

    /// <inheritdoc />
    public class NucleicAcidQuantificationRequestCommand : INucleicAcidQuantificationRequestCommand
    {
        public Guid CorrelationId { get; set; }

        public MeasurementTO MeasurementTO { get; set; }

        public double Factor { get; set; }
    }

    /// <summary>
    /// The quantification results of a nucleic acid sample.
    /// </summary>
    public interface INucleicAcidQuantificationResultsEvent : IMessage
    {
        Dictionary<string, object> QuantResults { get; }
    }

    /// <summary>
    /// Sends a nucleic acid measurement and its results to the analysis engine for identification.
    /// </summary>
    public interface INucleicAcidIdentificationRequestCommand : IMessage
    {
        WorkflowProgressTO WorkflowProgress { get; }

        MeasurementTO Measurement { get; }

        Dictionary<string, object> QuantResults { get; }
    }

    /// <inheritdoc />
    public class NucleicAcidIdentificationRequestCommand : INucleicAcidIdentificationRequestCommand
    {
        public Guid CorrelationId { get; set; }

        public WorkflowProgressTO WorkflowProgress { get; set; }

        public MeasurementTO Measurement { get; set; }

        public Dictionary<string, object> QuantResults { get; set; }
    }

    #endregion

    #region Protein A280

    /// <summary>
    /// Asks the analysis engine to quantify a protein A280 sample.
    /// </summary>
    public interface IProteinA280QuantificationRequestCommand : IMessage
    {
        MeasurementTO MeasurementTO { get; }

        string SampleType { get; }

        string ExtCoef { get; }

        string E1000 { get; }

        string MW { get; }
    }

    /// <inheritdoc />
    public class ProteinA280QuantificationRequestCommand : IProteinA280QuantificationRequestCommand
    {
        public Guid CorrelationId { get; set; }

        public MeasurementTO MeasurementTO { get; set; }

        public string SampleType { get; set; }

        public string ExtCoef { get; set; }

        public string E1000 { get; set; }

        public string MW { get; set; }
    }

    /// <summary>
    /// The quantification results of a protein A280 sample.
    /// </summary>
    public interface IProteinA280QuantificationResultsEvent : IMessage
    {
        Dictionary<string, object> QuantResults { get; }
    }

    /// <summary>
    /// Sends a protein A280 measurement and its results to the analysis engine for identification.
    /// </summary>
    public interface IProteinA280IdentificationRequestCommand : IMessage
    {
        WorkflowProgressTO WorkflowProgress { get; }

        MeasurementTO Measurement { get; }

        Dictionary<string, object> QuantResults { get; }
    }

    /// <inheritdoc />
    public class ProteinA280IdentificationRequestCommand : IProteinA280IdentificationRequestCommand
    {
        public Guid CorrelationId { get; set; }

        public WorkflowProgressTO WorkflowProgress { get; set; }

        public MeasurementTO Measurement { get; set; }

        public Dictionary<string, object> QuantResults { get; set; }
    }

    #endregion

    #region Protein A205

    /// <summary>
    /// Asks the analysis engine to quantify a protein A205 sample.
    /// </summary>
    public interface IProteinA205QuantificationRequestCommand : IMessage
    {
        MeasurementTO MeasurementTO { get; }

        string SampleType { get; }

        string ExtCoef { get; }
    }

    /// <inheritdoc />
    public class ProteinA205QuantificationRequestCommand : IProteinA205QuantificationRequestCommand
    {
        public Guid CorrelationId { get; set; }

        public MeasurementTO MeasurementTO { get; set; }

        public string SampleType { get; set; }

        public string ExtCoef { get; set; }
    }

    /// <summary>
    /// The quantification results of a protein A205 sample.
    /// </summary>
    public interface IProteinA205QuantificationResultsEvent : IMessage
    {
        Dictionary<string, object> QuantResults { get; }
    }

    /// <summary>
    /// Sends a protein A205 measurement and its results to the analysis engine for identification.
    /// </summary>
    public interface IProteinA205IdentificationRequestCommand : IMessage
    {
        WorkflowProgressTO WorkflowProgress { get; }

        MeasurementTO Measurement { get; }

        Dictionary<string, object> QuantResults { get; }
    }

    #endregion

    #region MicroArray

    /// <summary>
    /// Asks the analysis engine to quantify a microarray sample.
    /// </summary>
    public interface IMicroArrayQuantificationRequestCommand : IMessage
    {
        MeasurementTO MeasurementTO { get; }

        MicroArraySettings MicroArraySettings { get; }
    }

    /// <inheritdoc />
    public class MicroArrayQuantificationRequestCommand : IMicroArrayQuantificationRequestCommand
    {
        public Guid CorrelationId { get; set; }

        public MeasurementTO MeasurementTO { get; set; }

        public MicroArraySettings MicroArraySettings { get; set; }
    }

    /// <summary>
    /// The quantification results of a microarray sample, with its two dyes.
    /// </summary>
    public interface IMicroArrayQuantificationResultsEvent : IMessage
    {
        Dictionary<string, object> QuantResults { get; }

        string Dye1 { get; }

        string Dye2 { get; }
    }

    /// <summary>
    /// Sends a microarray measurement and its results to the analysis engine for deconvolution.
    /// </summary>
    public interface IMicroArrayIdentificationRequestCommand : IMessage
    {
        WorkflowProgressTO WorkflowProgress { get; }

        MeasurementTO Measurement { get; }

        Dictionary<string, object> QuantResults { get; }
    }

    /// <inheritdoc />
    public class MicroArrayIdentificationRequestCommand : IMicroArrayIdentificationRequestCommand
    {
        public Guid CorrelationId { get; set; }

        public WorkflowProgressTO WorkflowProgress { get; set; }

        public MeasurementTO Measurement { get; set; }

        public Dictionary<string, object> QuantResults { get; set; }
    }

    #endregion

    #region Proteins and labels

    /// <summary>
    /// Asks the analysis engine to quantify a proteins and labels sample.
    /// </summary>
    public interface IProteinsAndLabelsQuantificationRequestCommand : IMessage
    {
        MeasurementTO MeasurementTO { get; }

        ProteinsAndLabelsSettings ProteinsAndLabelsSettings { get; }
    }

    /// <inheritdoc />
    public class ProteinsAndLabelsQuantificationRequestCommand : IProteinsAndLabelsQuantificationRequestCommand
    {
        public Guid CorrelationId { get; set; }

        public MeasurementTO MeasurementTO { get; set; }

        public ProteinsAndLabelsSettings ProteinsAndLabelsSettings { get; set; }
    }

    /// <summary>
    /// The quantification results of a proteins and labels sample.
    /// </summary>
    public interface IProteinsAndLabelsQuantificationResultsEvent : IMessage
    {
        Dictionary<string, object> QuantResults { get; }
    }

    /// <summary>
    /// Sends a proteins and labels measurement and its results to the analysis engine for identification.
    /// </summary>
    public interface IProteinsAndLabelsIdentificationRequestCommand : IMessage
    {
        WorkflowProgressTO WorkflowProgress { get; }

        MeasurementTO Measurement { get; }

        Dictionary<string, object> QuantResults { get; }
    }

    /// <inheritdoc />
    public class ProteinsAndLabelsIdentificationRequestCommand : IProteinsAndLabelsIdentificationRequestCommand
    {
        public Guid CorrelationId { get; set; }

        public WorkflowProgressTO WorkflowProgress { get; set; }

        public MeasurementTO Measurement { get; set; }

        public Dictionary<string, object> QuantResults { get; set; }
    }

    #endregion

    #region Colorimetrics

    /// <summary>
    /// Asks the analysis engine to quantify a colorimetrics sample.
    /// </summary>
    public interface IColorimetricsQuantificationRequestCommand : IMessage
    {
        MeasurementTO MeasurementTO { get; }

        ColorimetricsSettings ColorimetricsSettings { get; }
    }

    /// <inheritdoc />
    public class ColorimetricsQuantificationRequestCommand : IColorimetricsQuantificationRequestCommand
    {
        public Guid CorrelationId { get; set; }

        public MeasurementTO MeasurementTO { get; set; }

        public ColorimetricsSettings ColorimetricsSettings { get; set; }
    }

    /// <summary>
    /// The quantification results of a colorimetrics sample.
    /// </summary>
    public interface IColorimetricsQuantificationResultsEvent : IMessage
    {
        Dictionary<string, object> QuantResults { get; }
    }

    /// <summary>
    /// Gives the analysis engine the standards of an existing experiment, to build its standard curve.
    /// </summary>
    public interface IColorimetricsInitialStandardsRequestCommand : IMessage
    {
        string StandardGroupId { get; }

        string SampleType { get; }

        string CurveType { get; }

        List<double> Absourbances { get; }

        List<double> Concentrations { get; }
    }

    /// <inheritdoc />
    public class ColorimetricsInitialStandardsRequestCommand : IColorimetricsInitialStandardsRequestCommand
    {
        public Guid CorrelationId { get; set; }

        public string StandardGroupId { get; set; }

        public string SampleType { get; set; }

        public string CurveType { get; set; }

        public List<double> Absourbances { get; set; }

        public List<double> Concentrations { get; set; }
    }

    /// <summary>
    /// Tells whether the analysis engine took the initial standards.
    /// </summary>
    public interface IColorimetricsInitialStandardsResultEvent : IMessage
    {
        bool IsSucceeded { get; }
    }

    #endregion

    #region Chemometric

    /// <summary>
    /// Asks the analysis engine to quantify a chemometric sample.
    /// </summary>
    public interface IChemometricQuantificationRequestCommand : IMessage
    {
        MeasurementTO MeasurementTO { get; }

        ChemometricMethod ChemometricMethod { get; }
    }

    /// <inheritdoc />
    public class ChemometricQuantificationRequestCommand : IChemometricQuantificationRequestCommand
    {
        public Guid CorrelationId { get; set; }

        public MeasurementTO MeasurementTO { get; set; }

        public ChemometricMethod ChemometricMethod { get; set; }
    }

    /// <summary>
    /// The quantification results of a chemometric sample.
    /// </summary>
    public interface IChemometricQuantificationResultsEvent : IMessage
    {
        Dictionary<string, object> QuantResults { get; }

        string SpectrumResultsInString { get; }

        ChemometricMethod MethodParametersInfo { get; }
    }

    #endregion

    #region Custom method

    /// <summary>
    /// Asks the analysis engine to quantify a custom method sample.
    /// </summary>
    public interface ICustomMethodQuantificationRequestCommand : IMessage
    {
        MeasurementTO MeasurementTO { get; }

        CustomMethodSettings CustomMethod { get; }
    }

    /// <inheritdoc />
    public class CustomMethodQuantificationRequestCommand : ICustomMethodQuantificationRequestCommand
    {
        public Guid CorrelationId { get; set; }

        public MeasurementTO MeasurementTO { get; set; }

        public CustomMethodSettings CustomMethod { get; set; }
    }

    /// <summary>
    /// The quantification results of a custom method sample.
    /// </summary>
    public interface ICustomMethodQuantificationResultsEvent : IMessage
    {
        Dictionary<string, object> QuantResults { get; }

        CustomMethodParametersInfo MethodParamInfo { get; }
    }

    #endregion
}
