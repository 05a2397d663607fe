namespace Pegasus.Backend.Engines.MeasureEngine
{
   /// <summary>
   /// The different pathlength measure options.
   /// </summary>
   public enum PathlengthOptions
   {
      /// <summary>
      /// Values are sequential rather than separate bits, so exactly one option applies. Zero is
      /// the unset default.
      /// </summary>
      None = 0,
      OptimzeBySingleLocation = 1,
      OptimizeByRange = 2,
      OptimzeBySingleLocationLimitPathlength = 3,
      OptimizeByRangeLimitPathlength = 4,
      FixedDifferential = 5
   }
}
