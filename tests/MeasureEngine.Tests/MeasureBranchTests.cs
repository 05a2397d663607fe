/*
 * Drives the measure engine through a test host with blank-then-sample command sequences and
 * checks the branches a plain run leaves out. These are the extinction coefficient sent per sample
 * type and culture, a refused save ending in Error, and the order of colorimetrics standards
 * against quantification. They also cover the calibration or standard arguments of custom methods
 * and which diagnostics measurements replace older ones. Recorders connected to the host's bus
 * observe published messages, and the saved measurement's workflow arguments show what reached the
 * instrument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.Contracts.DataEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;
using Xunit;
using static MeasureEngine.Tests.TestHost;

namespace MeasureEngine.Tests
{
    /// <summary>
    /// The branches of the measure jobs that a plain blank-then-sample run does not take.
    /// </summary>
    public class MeasureBranchTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test case, so every test gets its own
        /// host, and blanked applications, saved measurements and standard curves never carry over
        /// between tests.
        /// </summary>
        private readonly TestHost _host = new TestHost();

        /// <summary>
        /// The expected 6.60 matches 43.8 × 10 / 66.4 = 6.596 rounded to two places; the "n/a" row
        /// expects 10.0 instead, and the E1 row expects the given 12.5 unchanged.
        /// </summary>
        [Theory]
        [InlineData("OtherProteinEmw", "43.8", "66.4", "6.60")]
        [InlineData("OtherProteinEmw", "43.8", "n/a", "10.0")]
        [InlineData("OtherProteinE1", "43.8", "66.4", "12.5")]
        [InlineData("OtherProteinEmw", "43.8", "66.4", "6.60", "de-DE")]
        public void ProteinExtinctionCoefficientFollowsTheSampleType(string sampleType, string e1000, string mw, string extCoef, string culture = null)
        {
            // Under de-DE the decimal separator is a comma, yet this row expects the same "6.60"
            // as the invariant row.
            if (culture != null) _host.UseCulture(culture);
            // The instrument stub fails a sample workflow of an application with no measured
            // blank, so each application gets its blank first.
            _host.Send<IProteinA280BlankMeasureCommand>(new { SearchableAppName = "ProteinA280", SampleType = sampleType, BeamPath = "Pedestal" });
            var a280 = _host.AssertSampleSaved(_host.Send<IProteinA280SampleMeasureCommand>(new
            {
                SampleName = "Protein 1",
                ProteinA280AcidSettings = new ProteinA280Settings { SearchableAppName = "ProteinA280", SampleType = sampleType, ExtCoef = "12.5", E1000 = e1000, MW = mw, BeamPath = "Pedestal" }
            }));

            _host.Send<IProteinsAndLabelsBlankMeasureCommand>(new { SearchableAppName = "ProteinsAndLabels", SampleType = sampleType, BeamPath = "Pedestal" });
            var labels = _host.AssertSampleSaved(_host.Send<IProteinsAndLabelsSampleMeasureCommand>(new
            {
                SampleName = "Protein 1",
                ProteinsAndLabelsSettings = new ProteinsAndLabelsSettings { SearchableAppName = "ProteinsAndLabels", SampleType = sampleType, ExtCoef = "12.5", E1000 = e1000, MW = mw, BeamPath = "Pedestal" }
            }));

            // The instrument stub copies the workflow input arguments into the measurement blob
            // under "WorkflowArgs", so this checks the extcoef the measure engine sent with the
            // request.
            Assert.Equal(extCoef, WorkflowArgs(a280.Measurement)["extcoef"]);
            Assert.Equal(extCoef, WorkflowArgs(labels.Measurement)["extcoef"]);
        }

        [Fact]
        public void DataEngineRefusingTheMeasurementEndsInError()
        {
            // Here the recorder on the data-engine queue answers every saving request with IsSaved
            // = false.
            var host = new TestHost(data: false);
            host.Bus.Connect("data-engine", new Recorder<IMeasurementSavingRequestCommand>(request =>
                host.Bus.Publish<IMeasurementSavingResultsEvent>(new { request.CorrelationId, IsSaved = false })));

            var progress = Progress(host.Send<INucleicAcidBlankMeasureCommand>(new { SearchableAppName = "dsDNA", BeamPath = "Pedestal" }));

            // The instrument stub itself reports Completed, so the Error state and its reason come
            // only from the refused save.
            Assert.Equal(("PcModeBlank", WorkflowState.Error), (progress.WorkflowName, progress.State));
            Assert.StartsWith("Measurement data could not be saved.", progress.ReasonForFailure);
        }

        [Fact]
        public void ColorimetricsStandardsOfAnExistingExperimentGoToAnalysisBeforeQuantification()
        {
            // The bus hands each message to every connected handler whose IHandle<T> accepts it,
            // on one FIFO thread, so this recorder sees every published IMessage in publish order.
            var messages = new Recorder<IMessage>();
            _host.Bus.Connect("recorder", messages);
            var experimentId = Guid.NewGuid();
            _host.Send<IColorimetricBlankMeasureCommand>(new { SearchableAppName = "ProteinBCA", SampleType = "ProteinBCA", BeamPath = "Pedestal" });

            _host.AssertSampleSaved(_host.Send<IColorimetricsSampleMeasureCommand>(new { SampleName = "Lysate 1", ColorimetricsSettings = MeasureJobTests.Standards(experimentId) }));

            // The first standards request must come before the only quantification request, so the
            // standard curve is stored before the sample is read against it. With the two
            // standards below, the slope is (1000 − 125) / (0.5 − 0.1) = 2187.5, so absorbance 0.3
            // reads as 562.5.
            var requests = messages.Messages.Where(m => m is IColorimetricsInitialStandardsRequestCommand || m is IColorimetricsQuantificationRequestCommand).ToList();
            var standards = Assert.IsAssignableFrom<IColorimetricsInitialStandardsRequestCommand>(requests.First());
            Assert.IsAssignableFrom<IColorimetricsQuantificationRequestCommand>(Assert.Single(requests.Skip(1)));
            // The analysis stub looks up curves by the measurement's ExperimentId as a string, so
            // this group id must be that same string.
            Assert.Equal(experimentId.ToString(), standards.StandardGroupId);
            Assert.Equal(new List<double> { 0.1, 0.5 }, standards.Absourbances);
            Assert.Equal(new List<double> { 125, 1000 }, standards.Concentrations);

            // After the add-or-update event succeeds, the assertions expect a second standards
            // request, quantification and sample save, two of each in all.
            _host.Send<IAddOrUpdateColorimetricsStandardMeasurementsEvent>(new { IsSucceeded = true });

            Assert.Equal(2, messages.Messages.Count(m => m is IColorimetricsInitialStandardsRequestCommand));
            Assert.Equal(2, messages.Messages.Count(m => m is IColorimetricsQuantificationRequestCommand));
            Assert.Equal(2, messages.Messages.Count(m => m is IMeasurementSavingRequestCommand request && request.MeasurementTO.MeasurementType == "Sample"));
        }

        [Fact]
        public void ColorimetricsSampleOfANewExperimentIsQuantifiedWithoutStandards()
        {
            var messages = new Recorder<IColorimetricsInitialStandardsRequestCommand>();
            _host.Bus.Connect("recorder", messages);
            _host.Send<IColorimetricBlankMeasureCommand>(new { SearchableAppName = "ProteinBCA", SampleType = "ProteinBCA", BeamPath = "Pedestal" });
            var settings = MeasureJobTests.Standards(Guid.NewGuid());
            // Only this flag differs from the previous test's settings.
            settings.IsStandardFromExistingExperiment = false;

            var sample = _host.AssertSampleSaved(_host.Send<IColorimetricsSampleMeasureCommand>(new { SampleName = "Lysate 1", ColorimetricsSettings = settings }));

            // No standards request means the analysis stub finds no curve and returns the
            // absorbance without a Concentration.
            Assert.Empty(messages.Messages);
            Assert.Equal(Guid.Empty, sample.Measurement.ExperimentId);
            Assert.False(WorkflowArgs(sample.Measurement).ContainsKey("experimentid"));
        }

        [Fact]
        public void CustomSampleCarriesItsCalibrationIndexAndStandardItsId()
        {
            _host.Send<ICustomMethodBlankMeasureCommand>(new { IsStandardMethod = true, StartWavelength = 220.0, EndWavelength = 600.0, BeamPath = "Pedestal" });

            var sample = WorkflowArgs(_host.AssertSampleSaved(_host.Send<ICustomMethodSampleMeasureCommand>(new
                { SampleName = "Sample 1", CustomMethodSettings = MeasureJobTests.CustomSettings(isSample: true, isStandard: false) }), "AnalysisResult").Measurement);
            var standard = WorkflowArgs(_host.AssertSampleSaved(_host.Send<ICustomMethodSampleMeasureCommand>(new
                { SampleName = "Standard 3", CustomMethodSettings = MeasureJobTests.CustomSettings(isSample: false, isStandard: true) }), "AnalysisResult").Measurement);

            // Workflow arguments are strings, so the index, id and flag compare as text, with the
            // flag as "True".
            Assert.Equal("2", sample["LastCalibrationIndex"]);
            Assert.False(sample.ContainsKey("StandardId"));
            Assert.Equal(("3", "True"), (standard["StandardId"], standard["IsStandardSample"]));
            Assert.False(standard.ContainsKey("LastCalibrationIndex"));
        }

        [Fact]
        public void IntensityAndImageChecksReplaceTheirOlderMeasurementsButVerificationsAccumulate()
        {
            // Each check is saved twice. The data engine stub drops older measurements of the same
            // AppType only when the request asks for it, so counts of 1 show replacement and 2
            // show accumulation.
            for (var i = 0; i < 2; i++)
            {
                _host.AssertSampleSaved(_host.Send<IIntensityCheckMeasureCommand>(new { BeamPath = "Pedestal" }), null);
                _host.AssertSampleSaved(_host.Send<IImageCheckMeasureCommand>(new { UserName = "ana" }), null);
                _host.AssertSampleSaved(_host.Send<IPVSampleMeasurementCommand>(new { SampleName = "PV", CalTargetAbs260WL = 0.5 }), null);
            }

            // The instrument stub builds AppType as application, "^", searchable name, which gives
            // these keys.
            var held = _host.Data.Measurements.GroupBy(m => m.AppType).ToDictionary(g => g.Key, g => g.Count());
            Assert.Equal(1, held["Diagnostics^DiagnosticsIntensityCheck"]);
            Assert.Equal(1, held["Diagnostics^DiagnosticsCamera"]);
            Assert.Equal(2, held["Diagnostics^DiagnosticsPV"]);
        }
    }
}
