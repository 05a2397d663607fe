namespace Pegasus.Backend.Engines.MeasureEngine
{
   /// <summary>
   /// The different beampath settings.
   /// </summary>
   public enum Beampaths
   {
      /// <summary>
      /// Zero is the default, so an unset beampath keeps the current setting instead of switching.
      /// </summary>
      UseCurrentSetting = 0,
      Pedestal = 1,
      Cuvette = 2,
   }
}
