/*
 * Checks the static MeasureSettingsConfig builders, which turn each application's settings into a
 * string dictionary, and the name lookup GetTypeFromString. Each test builds settings objects
 * directly, calls a GetSerialized method, and compares keys such as PathlengthOption,
 * DiffThresholdLocation, StartWavelength, StopWavelength, Pathlength and the baseline keys. No bus
 * or host is started; the chemometric case wraps an anonymous payload with MessageProxy.Create to
 * obtain a command interface. Several assertions check that a key is absent, because the builders
 * leave keys out in some cases.
 */
using System;
using System.Collections.Generic;
using DataStorage.SharedObjects;
using Pegasus.Backend.Engines.MeasureEngine;
using Pegasus.Common.Contracts.MeasureEngine;
using Pegasus.Stubs;
using Xunit;
using static Pegasus.Backend.Engines.MeasureEngine.ApplicationSettings;

namespace MeasureEngine.Tests
{
    public class MeasureSettingsConfigTests
    {
        [Fact]
        public void UvVisPathlengthOptionFollowsAutoPathlengthThenAnalyticalWavelength()
        {
            // The cases are checked in order of precedence. Automated path length wins even when
            // an analytical wavelength is set, giving OptimizeByRange with DiffThresholdLocation
            // 220 rather than 300.
            var auto = MeasureSettingsConfig.GetSerializedUvVisSettings(new UvWavelengthSettings
                { BeamPath = "Pedestal", AutomatedPathLengthIsChecked = true, UseUVVisAnalyticalWavelength = true, UVVisAnalyticalWavelength = 300 });
            Assert.Equal("OptimizeByRange", auto["PathlengthOption"]);
            Assert.Equal("220", auto["DiffThresholdLocation"]);

            // Without automated path length, the analytical wavelength 300 gives the
            // single-location option at 300. The expected text is spelled OptimzeBySingleLocation,
            // as the builder writes it.
            var analytical = MeasureSettingsConfig.GetSerializedUvVisSettings(new UvWavelengthSettings
                { BeamPath = "Pedestal", UseUVVisAnalyticalWavelength = true, UVVisAnalyticalWavelength = 300 });
            Assert.Equal("OptimzeBySingleLocation", analytical["PathlengthOption"]);
            Assert.Equal("300", analytical["DiffThresholdLocation"]);

            // Asking for the analytical wavelength without giving one falls back to
            // FixedDifferential. DiffThresholdLocation is dropped and the full 190 to 850 range is
            // kept.
            var unsetWavelength = MeasureSettingsConfig.GetSerializedUvVisSettings(new UvWavelengthSettings
                { BeamPath = "Pedestal", UseUVVisAnalyticalWavelength = true });
            Assert.Equal("FixedDifferential", unsetWavelength["PathlengthOption"]);
            Assert.False(unsetWavelength.ContainsKey("DiffThresholdLocation"));
            Assert.Equal(("190", "850"), (unsetWavelength["StartWavelength"], unsetWavelength["StopWavelength"]));
        }

        [Fact]
        public void BaselineAndCuvettePathlengthAreSetOnlyWhenAsked()
        {
            // A cuvette path length of 2 is written as "2000", a factor of 1000. The baseline
            // becomes OnePoint at 340 because the checkbox is set.
            var cuvette = MeasureSettingsConfig.GetSerializedNucleicAcidSettings(new NucleicAcidSettings
                { BeamPath = "Cuvette", CuvettePathLength = 2, BaselineCorrectionIsChecked = true, BaseLineCorrectionWavelength = 340 });
            Assert.Equal("2000", cuvette["Pathlength"]);
            Assert.Equal("OnePoint", cuvette["BaselineRequested"]);
            Assert.Equal("340", cuvette["BaselinePt1"]);

            // On the pedestal the same cuvette length is ignored and Pathlength is "0". With the
            // baseline unchecked, BaselineRequested is None and BaselinePt1 is absent, even though
            // a wavelength was given.
            var pedestal = MeasureSettingsConfig.GetSerializedNucleicAcidSettings(new NucleicAcidSettings
                { BeamPath = "Pedestal", CuvettePathLength = 2, BaseLineCorrectionWavelength = 340 });
            Assert.Equal("0", pedestal["Pathlength"]);
            Assert.Equal("None", pedestal["BaselineRequested"]);
            Assert.False(pedestal.ContainsKey("BaselinePt1"));
        }

        [Fact]
        public void SingleLocationApplicationsUseTheirOwnRangeAndAnalysisWavelength()
        {
            // Only BeamPath is set, so the range and location asserted below must come from each
            // application itself.
            var nucleicAcid = MeasureSettingsConfig.GetSerializedNucleicAcidSettings(new NucleicAcidSettings { BeamPath = "Pedestal" });
            var a280 = MeasureSettingsConfig.GetSerializedProteinA280Settings(new ProteinA280Settings { BeamPath = "Pedestal" });
            var a205 = MeasureSettingsConfig.GetSerializedProteinA205Settings(new ProteinA205Settings { BeamPath = "Pedestal" });

            // Each tuple gives the expected start, stop and DiffThresholdLocation: nucleic acid
            // 220 to 350 at 260, A280 220 to 350 at 280, and A205 190 to 350 at 205.
            foreach (var (settings, start, stop, location) in new[] { (nucleicAcid, "220", "350", "260"), (a280, "220", "350", "280"), (a205, "190", "350", "205") })
            {
                Assert.Equal("OptimzeBySingleLocation", settings["PathlengthOption"]);
                Assert.Equal((start, stop, location), (settings["StartWavelength"], settings["StopWavelength"], settings["DiffThresholdLocation"]));
            }
        }

        [Fact]
        public void FixedDifferentialApplicationsTakeTheirBaselineAndColorimetricRangeByName()
        {
            var microArray = MeasureSettingsConfig.GetSerializedMicroArraySettings(new MicroArraySettings { BeamPath = "Pedestal" });
            // MicroArray gets FixedDifferential and a BaselinePt1 of 850 without any baseline
            // being requested.
            Assert.Equal(("FixedDifferential", "850"), (microArray["PathlengthOption"], microArray["BaselinePt1"]));

            // ProteinBCA is recognised from SearchableAppName and gets a 450 to 750 range with
            // BaselinePt1 at 750.
            var bca = MeasureSettingsConfig.GetSerializedColorimetricsSettings(new ColorimetricsSettings { BeamPath = "Pedestal", SearchableAppName = "ProteinBCA" });
            Assert.Equal(("FixedDifferential", "750"), (bca["PathlengthOption"], bca["BaselinePt1"]));
            Assert.Equal(("450", "750"), (bca["StartWavelength"], bca["StopWavelength"]));

            // Biuret does not get a range of its own and falls back to the full 190 to 850.
            var unknown = MeasureSettingsConfig.GetSerializedColorimetricsSettings(new ColorimetricsSettings { BeamPath = "Pedestal", SearchableAppName = "Biuret" });
            Assert.Equal(("190", "850"), (unknown["StartWavelength"], unknown["StopWavelength"]));
        }

        [Fact]
        public void ChemometricPathlengthOptionFollowsAutoPathlengthThenAnalyticalWavelength()
        {
            // This local function wraps an anonymous payload as IChemometricSampleMeasureCommand.
            // It uses a 10.0 cuvette on the Cuvette beam path and a fixed 200 to 400 range, and
            // only the three method flags vary.
            Dictionary<string, string> Settings(bool auto, bool analytical, double wavelength) =>
                MeasureSettingsConfig.GetSerializedChemometricSettings(MessageProxy.Create<IChemometricSampleMeasureCommand>(new
                {
                    BeamPath = "Cuvette",
                    CuvettePathLength = 10.0,
                    ChemometricMethod = new ChemometricMethod
                        { AutoPathlength = auto, AnalyticalWavelengthChecked = analytical, AnalyticalWavelength = wavelength, MeasurementStartWavelength = 200, MeasurementEndWavelength = 400 }
                }));

            var auto = Settings(true, true, 300);
            Assert.Equal("OptimizeByRange", auto["PathlengthOption"]);
            Assert.False(auto.ContainsKey("DiffThresholdLocation"));
            // OptimizeByRange leaves out DiffThresholdLocation even though the analytical
            // wavelength is checked. The 10.0 cuvette is written as "10000".
            Assert.Equal(("200", "400", "10000"), (auto["StartWavelength"], auto["StopWavelength"], auto["Pathlength"]));

            var analytical = Settings(false, true, 300);
            Assert.Equal(("OptimzeBySingleLocation", "300"), (analytical["PathlengthOption"], analytical["DiffThresholdLocation"]));

            // A checked analytical wavelength of 0 counts as unset and falls back to
            // FixedDifferential.
            Assert.Equal("FixedDifferential", Settings(false, true, 0)["PathlengthOption"]);
        }

        [Fact]
        public void CustomPathlengthOptionFollowsAutoPathlengthWavelengthAndStandards()
        {
            // This local function builds custom-method settings with analysis wavelength 450 and
            // baseline wavelength 750; only the flags and the standard list vary between cases.
            Dictionary<string, string> Settings(bool auto, bool wavelengthSelected, bool standardCurve, List<double> standards, bool baseline = false) =>
                MeasureSettingsConfig.GetSerializedCustomSettings(new CustomMethodSettings
                {
                    BeamPath = "Pedestal",
                    MethodCreateDate = new DateTime(2026, 1, 2),
                    MethodParamInfo = new CustomMethodParametersInfo
                    {
                        AutoPathlength = auto, AnalysisWavelengthSelected = wavelengthSelected, IsStandardCurveMethod = standardCurve,
                        StandardList = standards, AnalysisWavelength = 450, BaselineCorrection = baseline, BaselineWavelength = 750
                    }
                });

            // With auto path length and a selected wavelength, the result is a single location at
            // 450 whatever the standards. With no selected wavelength, a standard list or a
            // standard-curve method gives OptimizeByRange, and neither gives a single location at
            // 450.
            Assert.Equal(("OptimzeBySingleLocation", "450"), Pick(Settings(true, true, true, new List<double> { 1, 2 })));
            Assert.Equal(("OptimzeBySingleLocation", "450"), Pick(Settings(true, false, false, null)));
            Assert.Equal(("OptimizeByRange", "0"), Pick(Settings(true, false, false, new List<double> { 1, 2 })));
            Assert.Equal(("OptimizeByRange", "0"), Pick(Settings(true, false, true, null)));
            // Without auto path length the result is FixedDifferential even when a wavelength is
            // selected. Unlike the chemometric builder, DiffThresholdLocation is still written
            // here, as "0".
            Assert.Equal(("FixedDifferential", "0"), Pick(Settings(false, true, false, null)));

            // BaselineCorrection gives OnePoint at BaselineWavelength 750. The settings are built
            // twice, once for each key read.
            Assert.Equal(("OnePoint", "750"), (Settings(false, false, false, null, true)["BaselineRequested"], Settings(false, false, false, null, true)["BaselinePt1"]));
            Assert.Equal("None", Settings(false, false, false, null)["BaselineRequested"]);
        }

        /// <summary>
        /// Reads the two keys that every custom case writes; the dictionary indexer throws
        /// KeyNotFoundException if either key is missing.
        /// </summary>
        private static (string, string) Pick(Dictionary<string, string> settings)
        {
            return (settings["PathlengthOption"], settings["DiffThresholdLocation"]);
        }

        [Fact]
        public void ApplicationNamesFoldCaseSpacesAndHyphens()
        {
            // Names are compared after case is folded and spaces and hyphens are removed, so
            // "Protein BCA" and "PROTEIN-bca" both give ProteinBCA.
            Assert.Equal(ApplicationType.ProteinBCA, GetTypeFromString("Protein BCA"));
            Assert.Equal(ApplicationType.ProteinBCA, GetTypeFromString("PROTEIN-bca"));
            // Some names map to a differently named type: ProteinPierce660nm gives ProteinPierce,
            // OD 600 gives CellCultures, and Custom Method With Standards gives Quant.
            Assert.Equal(ApplicationType.ProteinPierce, GetTypeFromString("ProteinPierce660nm"));
            Assert.Equal(ApplicationType.CellCultures, GetTypeFromString("OD 600"));
            Assert.Equal(ApplicationType.Quant, GetTypeFromString("Custom Method With Standards"));
            // Extra text such as " 2" is not stripped, so the name gives unknown; null also gives
            // unknown instead of throwing.
            Assert.Equal(ApplicationType.unknown, GetTypeFromString("ProteinBCA 2"));
            Assert.Equal(ApplicationType.unknown, GetTypeFromString(null));
        }
    }
}
