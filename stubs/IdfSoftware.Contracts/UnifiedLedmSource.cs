// Stand-in for IdfSoftware.Contracts.UnifiedLedmSource: the source a LEDM reader (IdfSoftware.Harvesters.UnifiedLedmIo) reads a printer through.
namespace IdfSoftware.Contracts
{
    public class UnifiedLedmSource
    {
    }
}
