namespace Pegasus.Backend.Engines.MeasureEngine
{
   /// <summary>
   /// The different measurement baseline types.
   /// </summary>
   public enum BaselineType
   {
      /// <summary>
      /// Zero is the default for an unset field, so an unset baseline type reads as None.
      /// </summary>
      None = 0,
      OnePoint = 1,
      TwoPoint = 2,
   }
}
