namespace IXVEVO.SupportFramework.ServiceManager.Interfaces
{
    /// <summary>The framework's service as its clients hold it; ServiceInterface.Instance is the one there is.</summary>
    public interface HPSAService
    {
    }
}
