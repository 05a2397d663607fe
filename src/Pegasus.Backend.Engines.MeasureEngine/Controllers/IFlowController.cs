namespace Pegasus.Backend.Engines.MeasureEngine.Controllers
{
   using Common.Contracts.BaseDefinitions;

   /// <summary>
   /// An object that represents the controller's logic.
   /// </summary>
   public interface IFlowController
   {
      void Start(IUserCommand command); // controller has a task and it needs to start doing things
      void Receive(IMessage message);   // message being received (response to a command we sent)
      void Stop();                      // controller's task has been completed, or controller is being asked to cancel
   }
}
