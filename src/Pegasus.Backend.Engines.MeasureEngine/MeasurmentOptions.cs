namespace Pegasus.Backend.Engines.MeasureEngine
{
   /// <summary>
   /// Tasks that can be done prior to performing a measure.
   /// </summary>
   public enum MeasurmentOptions
   {
      /// <summary>
      /// Values are distinct powers of two, so options can be combined bitwise; a new option needs
      /// the next unused bit.
      /// </summary>
      None = 0,
      RedoWavelengthCalibration = 1,
      DelayBeforeMeasurement = 2,
      CaptureImage = 4,
      SkipInitialization = 8
   }
}
