namespace IXVEVO.SupportFramework.ServiceManager.Interfaces
{
    public partial class ServiceInterface
    {
        /// <summary>Ends the caller's use of the service. The service runs in-process, so no channel stays open to end.</summary>
        public void Close()
        {
        }
    }
}
