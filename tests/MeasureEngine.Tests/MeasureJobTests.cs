/*
 * Drives each measurement job end to end through a fresh TestHost: a command is published on the
 * in-memory bus, the host waits until the bus is idle, and the test inspects the last message the
 * client received. Most sample tests first send the matching blank command, because the sample is
 * measured against a blank the data engine already holds. AssertBlankSaved and AssertSampleSaved
 * then confirm that the job completed and that the event's measurement is the same object as the
 * last one stored in the data stub. Quant results and workflow arguments are read back out of the
 * measurement's serialized blob through the host's Blob and WorkflowArgs helpers.
 */
using System;
using System.Linq;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;
using DataStorage.SharedObjects;
using Xunit;
using static MeasureEngine.Tests.TestHost;

namespace MeasureEngine.Tests
{
    /// <summary>
    /// Each job of the measure engine, run from the client through the bus to the stand-ins and back.
    /// </summary>
    public class MeasureJobTests
    {
        /// <summary>
        /// xUnit creates a new class instance for every test, so each test starts with its own bus,
        /// an empty data stub and no blank measured; the test that expects a sample to fail without
        /// a blank depends on this.
        /// </summary>
        private readonly TestHost _host = new TestHost();

        [Fact]
        public void InstrumentInitializationCompletes()
        {
            // The anonymous object is the command payload, published as T. Send returns only the
            // last message the client received, so intermediate progress events are never seen
            // here, only the final one.
            var last = _host.Send<IInstrumentInitCommand>(new { UserName = "ana" });

            Assert.IsAssignableFrom<IInstrumentInitProgressEvent>(last);
            // A tuple checks the workflow name and the state in one assertion, and both values are
            // shown if it fails.
            Assert.Equal(("InitializeInstrument", WorkflowState.Completed), (Progress(last).WorkflowName, Progress(last).State));
        }

        [Fact]
        public void UvVisSampleIsSavedAgainstTheBlankMeasuredBefore()
        {
            // The blank is saved first so that the sample below has a blank to be measured
            // against; its id is then read from the last stored measurement.
            _host.AssertBlankSaved(_host.Send<IBlankMeasurementCommand>(new { BeamPath = "Pedestal" }));
            var blankId = _host.Data.Measurements.Last().BlankId;

            // With quantKey set to null, AssertSampleSaved skips the comparison of QuantResults
            // with the blob, so this application is only checked for completing and being stored.
            var sample = _host.AssertSampleSaved(_host.Send<ISampleMeasurementCommand>(new
            {
                SampleName = "Dye mix",
                UvVisSettings = new UvWavelengthSettings { BeamPath = "Cuvette", CuvettePathLength = 10, WaveLengthList = new() { 260, 280 } }
            }), quantKey: null);

            Assert.Equal(blankId, sample.Measurement.BlankId);
            // The wavelength list 260, 280 must reach the workflow arguments under uvvislist as
            // the serialized array text "[260,280]".
            Assert.Equal("[260,280]", WorkflowArgs(sample.Measurement)["uvvislist"]);
        }

        [Fact]
        public void SampleBeforeAnyBlankFailsWithTheInstrumentsReason()
        {
            // No blank has been measured in this host, so the instrument refuses the sample. The
            // engine must pass the instrument's reason through in ReasonForFailure.
            var last = _host.Send<INucleicAcidSampleMeasureCommand>(new
            {
                SampleName = "DNA 1",
                NucleicAcidSettings = new NucleicAcidSettings { SearchableAppName = "dsDNA", BeamPath = "Pedestal", Factor = 50 }
            });

            Assert.Equal(WorkflowState.Failed, Progress(last).State);
            Assert.Contains("measure a blank first", Progress(last).ReasonForFailure);
            // The empty store shows that a failed sample produces no measurement at all.
            Assert.Empty(_host.Data.Measurements);
        }

        [Fact]
        public void NucleicAcidSampleIsQuantifiedWithItsFactor()
        {
            _host.AssertBlankSaved(_host.Send<INucleicAcidBlankMeasureCommand>(new { SearchableAppName = "dsDNA", BeamPath = "Pedestal" }));

            var sample = _host.AssertSampleSaved(_host.Send<INucleicAcidSampleMeasureCommand>(new
            {
                SampleName = "DNA 1",
                NucleicAcidSettings = new NucleicAcidSettings { SearchableAppName = "dsDNA", BeamPath = "Pedestal", Factor = 50 }
            }));

            // Concentration must equal A260 times the Factor of 50 sent in the settings. For
            // example, an A260 of 0.2 gives 10. A260 is cast to double before the multiplication.
            Assert.Equal((double)sample.QuantResults["A260"] * 50, sample.QuantResults["Concentration"]);
        }

        [Fact]
        public void ProteinA280SampleIsQuantified()
        {
            _host.AssertBlankSaved(_host.Send<IProteinA280BlankMeasureCommand>(new { SearchableAppName = "ProteinA280", SampleType = "Bsa", BeamPath = "Pedestal" }));

            var sample = _host.AssertSampleSaved(_host.Send<IProteinA280SampleMeasureCommand>(new
            {
                SampleName = "BSA 1",
                ProteinA280AcidSettings = new ProteinA280Settings { SearchableAppName = "ProteinA280", SampleType = "Bsa", BeamPath = "Pedestal" }
            }));

            // The settings give no ExtCoef, yet the workflow arguments must carry extcoef "6.7",
            // so the engine supplies the value for SampleType Bsa.
            Assert.Equal("6.7", WorkflowArgs(sample.Measurement)["extcoef"]);
        }

        [Fact]
        public void ProteinA205SampleIsQuantified()
        {
            _host.AssertBlankSaved(_host.Send<IProteinA205BlankMeasureCommand>(new { SearchableAppName = "ProteinA205", SampleType = "ProteinA205Method31", BeamPath = "Pedestal" }));

            var sample = _host.AssertSampleSaved(_host.Send<IProteinA205SampleMeasureCommand>(new
            {
                SampleName = "Peptide 1",
                ProteinA205AcidSettings = new ProteinA205Settings { SearchableAppName = "ProteinA205", SampleType = "ProteinA205Method31", ExtCoef = "31", BeamPath = "Pedestal" }
            }));

            // analyticalwavelength must be "205" even though the settings do not set it. ExtCoef
            // 31 is sent but is not asserted.
            Assert.Equal("205", WorkflowArgs(sample.Measurement)["analyticalwavelength"]);
        }

        [Fact]
        public void MicroArraySampleIsQuantifiedWithItsDyes()
        {
            _host.AssertBlankSaved(_host.Send<IMicroArrayBlankMeasureCommand>(new { SearchableAppName = "MicroArray", SampleType = "ssDNA", BeamPath = "Pedestal" }));

            var sample = _host.AssertSampleSaved(_host.Send<IMicroArraySampleMeasureCommand>(new
            {
                SampleName = "Probe 1",
                MicroArraySettings = new MicroArraySettings { SearchableAppName = "MicroArray", SampleType = "ssDNA", ExtCoef = "33", BeamPath = "Pedestal" }
            }));

            // dye1 is looked up at the top level of the blob and dye2 inside the workflow
            // arguments, so both places are checked.
            Assert.True(Blob(sample.Measurement).ContainsKey("dye1"));
            Assert.True(WorkflowArgs(sample.Measurement).ContainsKey("dye2"));
        }

        [Fact]
        public void ProteinsAndLabelsSampleIsQuantified()
        {
            _host.AssertBlankSaved(_host.Send<IProteinsAndLabelsBlankMeasureCommand>(new { SearchableAppName = "ProteinsAndLabels", SampleType = "LgG", BeamPath = "Pedestal" }));

            var sample = _host.AssertSampleSaved(_host.Send<IProteinsAndLabelsSampleMeasureCommand>(new
            {
                SampleName = "IgG-Cy3",
                ProteinsAndLabelsSettings = new ProteinsAndLabelsSettings { SearchableAppName = "ProteinsAndLabels", SampleType = "LgG", Dye1 = "Cy3", BeamPath = "Pedestal" }
            }));

            // The Dye1 value from the settings must appear unchanged in the blob under dye1.
            Assert.Equal("Cy3", Blob(sample.Measurement)["dye1"]);
        }

        [Fact]
        public void ColorimetricsSampleIsQuantifiedOnTheStandardsOfAnExistingExperiment()
        {
            var experimentId = Guid.NewGuid();
            // The blank carries the experiment id, and the stored measurement must keep it before
            // a sample is quantified against that experiment's standards.
            _host.AssertBlankSaved(_host.Send<IColorimetricBlankMeasureCommand>(new { SearchableAppName = "ProteinBCA", SampleType = "ProteinBCA", BeamPath = "Pedestal", ExperimentId = experimentId }));
            Assert.Equal(experimentId, _host.Data.Measurements.Last().ExperimentId);

            var sample = _host.AssertSampleSaved(_host.Send<IColorimetricsSampleMeasureCommand>(new
            {
                SampleName = "Lysate 1",
                ColorimetricsSettings = Standards(experimentId)
            }));

            Assert.Equal(experimentId, sample.Measurement.ExperimentId);
            Assert.True(sample.QuantResults.ContainsKey("Concentration"));
        }

        /// <summary>
        /// Builds ProteinBCA settings with a linear curve that reuse the standards of the given
        /// experiment. The data-info text holds three standard points: two under StandardId 1 and
        /// one under StandardId 2.
        /// </summary>
        internal static ColorimetricsSettings Standards(Guid experimentId)
        {
            return new ColorimetricsSettings
            {
                SearchableAppName = "ProteinBCA", SampleType = "ProteinBCA", CurveType = "Linear", BeamPath = "Pedestal",
                IsStandardFromExistingExperiment = true, ExperimentId = experimentId,
                ColorimetricsDataInfo = "{StandardDataInfos:[{StandardId:1,AvgAbs:0.1,Concentration:125},{StandardId:1,AvgAbs:0.9,Concentration:9},{StandardId:2,AvgAbs:0.5,Concentration:1000}]}"
            };
        }

        [Fact]
        public void ChemometricSampleIsQuantified()
        {
            // The chemometric blank takes only a wavelength range and a beam path; 200.0 and 400.0
            // are given as doubles.
            _host.AssertBlankSaved(_host.Send<IChemometricBlankMeasureCommand>(new { StartWavelength = 200.0, EndWavelength = 400.0, BeamPath = "Pedestal" }));

            var sample = _host.AssertSampleSaved(_host.Send<IChemometricSampleMeasureCommand>(new
            {
                SampleName = "Mix 1",
                BeamPath = "Pedestal",
                ChemometricMethod = new ChemometricMethod { MeasurementStartWavelength = 200, MeasurementEndWavelength = 400, AnalyticalWavelengthChecked = true, AnalyticalWavelength = 260 }
            }));

            // MethodParams must contain the text ChemometricMethod_Params, which shows that the
            // method's parameters were written into the workflow arguments.
            Assert.Contains("ChemometricMethod_Params", WorkflowArgs(sample.Measurement)["MethodParams"]);
        }

        [Fact]
        public void CustomMethodSampleIsQuantified()
        {
            _host.AssertBlankSaved(_host.Send<ICustomMethodBlankMeasureCommand>(new { StartWavelength = 220.0, EndWavelength = 600.0, BeamPath = "Pedestal" }));

            // quantKey AnalysisResult: this application's quant results are expected under that
            // blob key instead of the default key quant.
            var sample = _host.AssertSampleSaved(_host.Send<ICustomMethodSampleMeasureCommand>(new
            {
                SampleName = "Custom 1",
                CustomMethodSettings = CustomSettings(isSample: true, isStandard: false)
            }), quantKey: "AnalysisResult");

            Assert.Contains("CustomMethod_Params", WorkflowArgs(sample.Measurement)["MethodParams"]);
        }

        /// <summary>
        /// Builds Pedestal custom-method settings with analysis wavelength 450 inside a 220 to 600
        /// range. isSample and isStandard are copied into the flags of the same names.
        /// </summary>
        internal static CustomMethodSettings CustomSettings(bool isSample, bool isStandard)
        {
            return new CustomMethodSettings
            {
                BeamPath = "Pedestal", IsSample = isSample, IsStandard = isStandard, LastCalibrationIndex = 2, CurrentLoadStandardId = 3,
                MethodParamInfo = new CustomMethodParametersInfo { AnalysisWavelength = 450, MeasurementStartWavelength = 220, MeasurementEndWavelength = 600 }
            };
        }

        [Fact]
        public void PerformanceVerificationBlankAndSampleAreSaved()
        {
            // The PV blank and sample each carry two calibration targets as doubles.
            _host.AssertBlankSaved(_host.Send<IPVBlankMeasurementCommand>(new { CalTargetAbs260WL = 0.5, CalTargetAbs302WL = 0.3 }));

            var sample = _host.AssertSampleSaved(_host.Send<IPVSampleMeasurementCommand>(new { SampleName = "PV 1", CalTargetAbs260WL = 0.5, CalTargetAbs302WL = 0.3 }), quantKey: null);

            Assert.Equal("PcMeasureDiagnosticsPV", sample.Progress.WorkflowName);
            // The double 0.5 from the command must appear in the workflow arguments as the string
            // "0.5".
            Assert.Equal("0.5", WorkflowArgs(sample.Measurement)["CalTargetAbs260WL"]);
        }

        [Fact]
        public void IntensityCheckIsSaved()
        {
            // The intensity check needs no blank. It is stored without a quant check, and its
            // AppType joins two names with ^.
            var sample = _host.AssertSampleSaved(_host.Send<IIntensityCheckMeasureCommand>(new { BeamPath = "Pedestal" }), quantKey: null);

            Assert.Equal("Diagnostics^DiagnosticsIntensityCheck", sample.Measurement.AppType);
        }

        [Fact]
        public void ImageCheckIsSavedAndImageRecalibrationCompletes()
        {
            var experimentId = Guid.NewGuid();
            // The image check is stored with the experiment id that was sent in the command.
            var check = _host.AssertSampleSaved(_host.Send<IImageCheckMeasureCommand>(new { ExperimentId = experimentId }), quantKey: null);
            Assert.Equal(experimentId, check.Measurement.ExperimentId);

            var recalibration = Progress(_host.Send<IImageRecalibrationCommand>(new { UserName = "ana" }));

            Assert.Equal(("PcModeDiagnosticsImageRecalibration", WorkflowState.Completed), (recalibration.WorkflowName, recalibration.State));
            // Single on the store shows that recalibration only completes and adds no measurement
            // beyond the image check.
            Assert.Single(_host.Data.Measurements);
        }
    }
}
