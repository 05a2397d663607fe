/*
 * Keeps one flow controller per measurement type, keyed by name, and tracks the single controller
 * that is currently running. Start stops whatever is running, then looks up and starts the named
 * controller. Receive forwards every incoming message to that running controller only. All
 * controllers are built once in the constructor with the same publisher and are reused on every
 * later start.
 */
using System.Collections.Generic;
using Pegasus.Common.Contracts.BaseDefinitions;
using Pegasus.Common.MessagingInterfaces;

namespace Pegasus.Backend.Engines.MeasureEngine.Controllers
{
    public class ActiveControllers
    {
        /// <summary>
        /// Keys must match the controllerName passed to Start exactly, since the dictionary uses
        /// the default case-sensitive string comparer.
        /// </summary>
        public Dictionary<string, IFlowController> FlowControllers { get; }

        /// <summary>
        /// Null until the first successful Start, so Receive drops messages until then.
        /// </summary>
        public IFlowController RunningController { get; private set; }

        public ActiveControllers(IPublishEndpoint publisher)
        {
            FlowControllers = new Dictionary<string, IFlowController>
            {
                { "InstrumentInitController", new InstrumentInitController(publisher) },
                { "UvVisMeasureController", new UvVisMeasureController(publisher) },
                { ChemometricMeasureController.Name, new ChemometricMeasureController(publisher) },
                { "PerformanceVerificationController", new PerformanceVerificationController(publisher) },
                { "IntensityCheckController", new IntensityCheckController(publisher) },
                { "ImageCheckController", new ImageCheckController(publisher) },
                { "CustomMeasureController", new CustomMeasureController(publisher) },
                { "NucleicAcidMeasureController", new NucleicAcidMeasureController(publisher) },
                { "ProteinA280MeasureController", new ProteinA280MeasureController(publisher) },
                { "ProteinA205MeasureController", new ProteinA205MeasureController(publisher) },
                { "ProteinsAndLabelsMeasureController", new ProteinsAndLabelsMeasureController(publisher) },
                { ColorimetricsMeasureController.Name, new ColorimetricsMeasureController(publisher) },
                { "MicroArrayMeasureController", new MicroArrayMeasureController(publisher) },
            };
        }

        public void Start(string controllerName, IUserCommand commandMessage)
        {
            // The previous controller is stopped even when controllerName is unknown; in that case
            // RunningController still refers to the stopped controller.
            RunningController?.Stop();

            if (FlowControllers.ContainsKey(controllerName))
            {
                RunningController = FlowControllers[controllerName];
                RunningController.Start(commandMessage);
            }
        }

        public void Receive(IMessage message)
        {
            RunningController?.Receive(message);
        }
    }
}
