// Stand-in for the analysis engine: the server that quantifies measurements. It answers each quantification
// request with its results event, computed from the spectrum in the request's measurement and the request's
// factor, extinction coefficient or settings, and keeps the initial standards of colorimetrics experiments
// as the standard curves of their later samples.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Pegasus.Backend.Engines.MeasureEngine;
using Pegasus.Common.Contracts.AnalysisEngine;
using Pegasus.Common.Contracts.Instrument.TransferObjects;
using Pegasus.Common.MessagingInterfaces;
using Pegasus.Common.Utilities;

namespace Pegasus.Stubs
{
    /// <summary>
    /// Quantifies the measurements that the measure engine sends.
    /// </summary>
    public class AnalysisEngineStub : IHandle<INucleicAcidQuantificationRequestCommand>,
                                      IHandle<IProteinA280QuantificationRequestCommand>,
                                      IHandle<IProteinA205QuantificationRequestCommand>,
                                      IHandle<IMicroArrayQuantificationRequestCommand>,
                                      IHandle<IProteinsAndLabelsQuantificationRequestCommand>,
                                      IHandle<IColorimetricsQuantificationRequestCommand>,
                                      IHandle<IColorimetricsInitialStandardsRequestCommand>,
                                      IHandle<IChemometricQuantificationRequestCommand>,
                                      IHandle<ICustomMethodQuantificationRequestCommand>
    {
        private readonly IPublishEndpoint _bus;
        private readonly Dictionary<string, IColorimetricsInitialStandardsRequestCommand> _standardCurves =
            new Dictionary<string, IColorimetricsInitialStandardsRequestCommand>();

        public AnalysisEngineStub(IPublishEndpoint bus)
        {
            _bus = bus;
        }

        public Task Handle(INucleicAcidQuantificationRequestCommand message)
        {
            var a = Spectrum(message.MeasurementTO);
            var results = Absorbances(a, 230, 260, 280);
            results["A260/A280"] = At(a, 260) / At(a, 280);
            results["A260/A230"] = At(a, 260) / At(a, 230);
            results["Concentration"] = At(a, 260) * message.Factor;
            return _bus.Publish<INucleicAcidQuantificationResultsEvent>(new { message.CorrelationId, QuantResults = results });
        }

        public Task Handle(IProteinA280QuantificationRequestCommand message)
        {
            return _bus.Publish<IProteinA280QuantificationResultsEvent>(new
            {
                message.CorrelationId,
                QuantResults = ProteinA280(Spectrum(message.MeasurementTO), message.ExtCoef)
            });
        }

        public Task Handle(IProteinA205QuantificationRequestCommand message)
        {
            var a = Spectrum(message.MeasurementTO);
            var results = Absorbances(a, 205, 280);
            results["Concentration"] = At(a, 205) / Number(message.ExtCoef);
            return _bus.Publish<IProteinA205QuantificationResultsEvent>(new { message.CorrelationId, QuantResults = results });
        }

        public Task Handle(IMicroArrayQuantificationRequestCommand message)
        {
            var settings = message.MicroArraySettings;
            var a = Spectrum(message.MeasurementTO);
            var results = Absorbances(a, 260);
            var correction = settings.IsAnalysisCorrectionChecked ? At(a, settings.AnalysisCorrectionWavelength) : 0;
            results["Concentration"] = (At(a, 260) - correction) * Number(settings.ExtCoef);
            return _bus.Publish<IMicroArrayQuantificationResultsEvent>(new { message.CorrelationId, QuantResults = results });
        }

        public Task Handle(IProteinsAndLabelsQuantificationRequestCommand message)
        {
            return _bus.Publish<IProteinsAndLabelsQuantificationResultsEvent>(new
            {
                message.CorrelationId,
                QuantResults = ProteinA280(Spectrum(message.MeasurementTO), message.ProteinsAndLabelsSettings.ExtCoef)
            });
        }

        public Task Handle(IColorimetricsQuantificationRequestCommand message)
        {
            var wavelength = ApplicationSettings.AnalysisWavelength[
                ApplicationSettings.GetTypeFromString(message.ColorimetricsSettings.SearchableAppName)];
            var absorbance = At(Spectrum(message.MeasurementTO), wavelength);
            var results = new Dictionary<string, object> { { $"A{wavelength}", absorbance } };
            if (_standardCurves.TryGetValue(message.MeasurementTO.ExperimentId.ToString(), out var standards))
                results["Concentration"] = FromStandardCurve(standards.Absourbances, standards.Concentrations, absorbance);
            return _bus.Publish<IColorimetricsQuantificationResultsEvent>(new { message.CorrelationId, QuantResults = results });
        }

        public Task Handle(IColorimetricsInitialStandardsRequestCommand message)
        {
            var isSucceeded = message.Absourbances.Count > 1 && message.Absourbances.Count == message.Concentrations.Count;
            if (isSucceeded) _standardCurves[message.StandardGroupId] = message;
            return _bus.Publish<IColorimetricsInitialStandardsResultEvent>(new { message.CorrelationId, IsSucceeded = isSucceeded });
        }

        public Task Handle(IChemometricQuantificationRequestCommand message)
        {
            var method = message.ChemometricMethod;
            var a = Spectrum(message.MeasurementTO);
            var wavelength = method.AnalyticalWavelengthChecked ? method.AnalyticalWavelength : a.Aggregate((x, y) => y.Value > x.Value ? y : x).Key;
            var results = Absorbances(a, wavelength);
            return _bus.Publish<IChemometricQuantificationResultsEvent>(new
            {
                message.CorrelationId,
                QuantResults = results,
                SpectrumResultsInString = results.SerializeToString(),
                MethodParametersInfo = method
            });
        }

        public Task Handle(ICustomMethodQuantificationRequestCommand message)
        {
            var parameters = message.CustomMethod.MethodParamInfo;
            return _bus.Publish<ICustomMethodQuantificationResultsEvent>(new
            {
                message.CorrelationId,
                QuantResults = Absorbances(Spectrum(message.MeasurementTO), parameters.AnalysisWavelength),
                MethodParamInfo = parameters
            });
        }

        private static Dictionary<string, object> ProteinA280(Dictionary<int, double> a, string extCoef)
        {
            var results = Absorbances(a, 260, 280);
            results["Concentration"] = At(a, 280) * 10 / Number(extCoef);
            return results;
        }

        /// <summary>
        /// The least-squares line through the standards, read at the sample's absorbance.
        /// </summary>
        private static double FromStandardCurve(List<double> absorbances, List<double> concentrations, double absorbance)
        {
            double meanA = absorbances.Average(), meanC = concentrations.Average();
            var slope = absorbances.Zip(concentrations, (x, y) => (x - meanA) * (y - meanC)).Sum() /
                        absorbances.Sum(x => (x - meanA) * (x - meanA));
            return meanC + slope * (absorbance - meanA);
        }

        private static Dictionary<string, object> Absorbances(Dictionary<int, double> a, params double[] wavelengths)
        {
            return wavelengths.ToDictionary(l => $"A{l}", l => (object)At(a, l));
        }

        private static double At(Dictionary<int, double> a, double wavelength)
        {
            return a.TryGetValue((int)Math.Round(wavelength), out var absorbance) ? absorbance : double.NaN;
        }

        private static double Number(string value)
        {
            return double.Parse(value, CultureInfo.InvariantCulture);
        }

        private static Dictionary<int, double> Spectrum(MeasurementTO measurement)
        {
            return measurement.Blob.DeserializeDictionaryFromBytes()["spectrum"].ToString()
                .DeserializeFromString<Dictionary<int, double>>();
        }
    }
}
