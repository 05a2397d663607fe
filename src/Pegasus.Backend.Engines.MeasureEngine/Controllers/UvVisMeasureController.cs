/*
 * Turns a UV/Vis user command into a named workflow request of string arguments and passes it to
 * the base class to send. Start lets the base class handle the command first, then picks the blank
 * or sample path by the command's runtime type. Any other command type produces no request here.
 * Both paths fix the application type, sample type and searchable app name to "UVVis", and differ
 * in workflow name and extra arguments.
 */
namespace Pegasus.Backend.Engines.MeasureEngine.Controllers
{
   using Common.Contracts.BaseDefinitions;
   using Common.Contracts.Instrument.TransferObjects;
   using Common.Contracts.MeasureEngine;
   using Common.MessagingInterfaces;
   using Common.Utilities;
   using NServiceKit.Text;
   using System.Collections.Generic;

   public class UvVisMeasureController : MeasureControllerBase
   {
      #region Constants

      public const string Name = "UvVisMeasureController";

      #endregion constants

      #region Constructors

      public UvVisMeasureController(IPublishEndpoint publisher) : base(publisher)
      {

      }

      #endregion constructors

      #region Methods

      public override void Start(IUserCommand command)
      {
         // The base call runs before the type checks, so it happens even when neither branch
         // matches.
         base.Start(command);

         // what work order is being requested?
         if (command is IBlankMeasurementCommand blankCommand)
         {
            StartBlankMeasure(blankCommand);
         }
         else if (command is ISampleMeasurementCommand sampleCommand)
         {
            StartSampleMeasure(sampleCommand);
         }
      }

      /// <summary>
      /// The pathlength argument carries the cuvette path length only when the lowercased beam path
      /// equals "cuvette". Any other beam path, for example "pedestal", sends "0".
      /// </summary>
      private void StartBlankMeasure(IBlankMeasurementCommand blankCommand)
      {
         WorkflowRequestTO requestWorkflow = new WorkflowRequestTO
         {
            WorkflowName = "PcModeBlank",
            InputArgs = new Dictionary<string, string>
            {
               { "applicationtype", "UVVis" },
               { "sampletype", "UVVis" },
               { "searchableappname", "UVVis" },

               { "beampath", blankCommand.BeamPath.ToLower() },
               { "pathlength", blankCommand.BeamPath.ToLower() == "cuvette"
                  ? blankCommand.CuvettePathLength.ToString()
                  : "0" }
            }
         };

         SendWorkflowRequest(requestWorkflow);
      }

      /// <summary>
      /// Beam path and path length are read back from the dictionary built by
      /// MeasureSettingsConfig. That dictionary must hold the keys "Beampath" and "Pathlength", or
      /// the indexer throws KeyNotFoundException.
      /// </summary>
      private void StartSampleMeasure(ISampleMeasurementCommand sampleCommand)
      {
         // settings will be grouped together
         Dictionary<string, string> uvvisSettings = MeasureSettingsConfig.GetSerializedUvVisSettings(sampleCommand.UvVisSettings);
         string measurementSettings = TypeSerializer.SerializeToString(uvvisSettings);

         // The analytical wavelength uses format "f3", so 260 becomes "260.000", with the current
         // culture's decimal separator.
         WorkflowRequestTO requestWorkflow = new WorkflowRequestTO
         {
            WorkflowName = "PcModeMeasureSample",
            InputArgs = new Dictionary<string, string>
            {
               { "applicationtype", "UVVis" },
               { "sampletype", "UVVis" },
               { "searchableappname", "UVVis" },

               { "samplename", sampleCommand.SampleName },
               { "beampath", uvvisSettings["Beampath"] },
               { "pathlength", uvvisSettings["Pathlength"] },
               { "measurementsettings", measurementSettings },
               { "autopathlength", sampleCommand.UvVisSettings.AutomatedPathLengthIsChecked.ToString() },
               { "useanalyticalwavelength", sampleCommand.UvVisSettings.UseUVVisAnalyticalWavelength.ToString() },
               { "analyticalwavelength", sampleCommand.UvVisSettings.UVVisAnalyticalWavelength.ToString("f3") },
               { "usebaselinecorrection", sampleCommand.UvVisSettings.BaselineCorrectionIsChecked.ToString() },
               { "baselinept1", sampleCommand.UvVisSettings.BaseLineCorrectionWavelength.ToString() }
            }
         };

         // add the opt. UV/Vis list
         if (sampleCommand.UvVisSettings.WaveLengthList != null && sampleCommand.UvVisSettings.WaveLengthList.Count > 0)
         {
            // The key is added only for a non-null, non-empty list, so otherwise the workflow
            // receives no "uvvislist" key at all.
            requestWorkflow.InputArgs.Add("uvvislist", sampleCommand.UvVisSettings.WaveLengthList.SerializeToString());
         }

         SendWorkflowRequest(requestWorkflow);
      }

      #endregion methods
   }
}
