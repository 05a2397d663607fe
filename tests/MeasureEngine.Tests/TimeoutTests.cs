/*
 * Starts hosts with one stub engine left off the bus, so the engine's request is never answered,
 * and then uses NextEvent to wait up to 15 seconds for the engine's own timer to send one more
 * event. The blank test first checks that Send returns only a Started event. Each quantification
 * test sends a blank and then a sample. Each application ends in its own state: nucleic acid
 * Failed, micro array Error and chemometric InstrumentFault. ReasonForFailure is checked only by
 * its prefix.
 */
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.Contracts.MeasureEngine;
using Xunit;
using static MeasureEngine.Tests.TestHost;

namespace MeasureEngine.Tests
{
    /// <summary>
    /// A data engine or analysis engine that never answers: the engine's own timer ends the measurement,
    /// one test for each state and reason that the controllers give.
    /// </summary>
    public class TimeoutTests
    {
        [Fact]
        public void UnansweredDataSavingEndsInErrorAfterEightSeconds()
        {
            var host = new TestHost(data: false);
            // Without a data engine the blank cannot be stored, so the last event Send sees is
            // still Started, not Completed.
            Assert.Equal(WorkflowState.Started, Progress(host.Send<INucleicAcidBlankMeasureCommand>(new { SearchableAppName = "dsDNA", BeamPath = "Pedestal" })).State);

            var progress = Progress(host.NextEvent());

            Assert.Equal(("PcModeBlank", WorkflowState.Error), (progress.WorkflowName, progress.State));
            Assert.StartsWith("Measurement data saving timed out.", progress.ReasonForFailure);
        }

        [Fact]
        public void UnansweredNucleicAcidQuantificationFails()
        {
            // Only analysis is left off, so the blank is saved as usual and only the sample's
            // quantification goes unanswered.
            var host = new TestHost(analysis: false);
            host.Send<INucleicAcidBlankMeasureCommand>(new { SearchableAppName = "dsDNA", BeamPath = "Pedestal" });
            host.Send<INucleicAcidSampleMeasureCommand>(new
            {
                SampleName = "DNA 1",
                NucleicAcidSettings = new NucleicAcidSettings { SearchableAppName = "dsDNA", BeamPath = "Pedestal", Factor = 50 }
            });

            var progress = Progress(host.NextEvent());

            Assert.Equal(("PcModeMeasureSample", WorkflowState.Failed), (progress.WorkflowName, progress.State));
            Assert.StartsWith("NucleicAcid Method data quantification timed out.", progress.ReasonForFailure);
            // Single shows that the blank is stored but the sample whose quantification timed out
            // is not.
            Assert.Single(host.Data.Measurements);
        }

        [Fact]
        public void UnansweredMicroArrayQuantificationEndsInError()
        {
            var host = new TestHost(analysis: false);
            host.Send<IMicroArrayBlankMeasureCommand>(new { SearchableAppName = "MicroArray", SampleType = "ssDNA", BeamPath = "Pedestal" });
            host.Send<IMicroArraySampleMeasureCommand>(new
            {
                SampleName = "Probe 1",
                MicroArraySettings = new MicroArraySettings { SearchableAppName = "MicroArray", SampleType = "ssDNA", ExtCoef = "33", BeamPath = "Pedestal" }
            });

            var progress = Progress(host.NextEvent());

            // Only the state and the reason are checked here; the workflow name is not.
            Assert.Equal(WorkflowState.Error, progress.State);
            Assert.StartsWith("MicroArray Method data quantification timed out.", progress.ReasonForFailure);
        }

        [Fact]
        public void UnansweredChemometricQuantificationIsAnInstrumentFault()
        {
            var host = new TestHost(analysis: false);
            host.Send<IChemometricBlankMeasureCommand>(new { StartWavelength = 200.0, EndWavelength = 400.0, BeamPath = "Pedestal" });
            host.Send<IChemometricSampleMeasureCommand>(new
            {
                SampleName = "Mix 1",
                BeamPath = "Pedestal",
                ChemometricMethod = new ChemometricMethod { MeasurementStartWavelength = 200, MeasurementEndWavelength = 400 }
            });

            var progress = Progress(host.NextEvent());

            // The chemometric timeout is reported as InstrumentFault rather than Failed or Error.
            Assert.Equal(WorkflowState.InstrumentFault, progress.State);
            Assert.StartsWith("Chemometric data quantification timed out.", progress.ReasonForFailure);
        }
    }
}
